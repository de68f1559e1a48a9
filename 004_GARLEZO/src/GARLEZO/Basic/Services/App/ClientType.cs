namespace GARLEZO.Basic.Services.App
{
    /// <summary>
    /// What IApp.GetClientType() returns.
    /// </summary>
    public static class ClientType
    {
        public const int Video = 0;
        public const int Pictures = 1;
    }
}
