namespace GARLEZO.Pictures.ViewModels.Tasks
{
    /// <summary>
    /// Status values of a picture task (TaskVM.Status) as the service sends them.
    /// </summary>
    public static class TaskStatus
    {
        /// <summary>
        /// Created, its files still on their way (upload, arranging, zipping) or waiting.
        /// </summary>
        public const int Preview = 0;
        public const int Rendering = 1;
        /// <summary>
        /// Rendering finished; the results can be downloaded.
        /// </summary>
        public const int Downloaded = 2;
        public const int Suspend = 3;
        public const int Stoped = 4;
        public const int Error = 6;
        /// <summary>
        /// The results are being packed (downloads wait).
        /// </summary>
        public const int Zipping = 9;
        public const int Transmittable = 10;
    }
}
