namespace GARLEZO.Basic.Services.App
{
    /// <summary>
    /// Client types by the render software they serve, as IApp.GetClientType() returns them.
    /// </summary>
    public static class ClientTypeEn
    {
        /// <summary>
        /// The picture client, which renders 3ds Max scenes only.
        /// </summary>
        public const int Max = GARLEZO.Basic.Models.ClientType.Picture;
    }
}
