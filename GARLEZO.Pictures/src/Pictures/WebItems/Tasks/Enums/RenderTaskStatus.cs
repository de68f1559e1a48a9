namespace GARLEZO.Pictures.WebItems.Tasks.Enums
{
    /// <summary>
    /// Status values of a render task in the service's replies.
    /// </summary>
    public static class RenderTaskStatus
    {
        public const int Rendering = 1;
        public const int Completed = 2;
    }
}
