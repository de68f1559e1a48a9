namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// States of a created task until its files are on the service, as
    /// CreateTaskService.GetTaskPreviewStatus gives them (0: none).
    /// </summary>
    public static class TaskPreviewStatus
    {
        public const int Uploading = 1;
        public const int Arranging = 2;
        public const int Zipping = 3;
    }
}
