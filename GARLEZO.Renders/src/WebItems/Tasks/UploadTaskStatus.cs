namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// States of a task as the upload sees them.
    /// </summary>
    public enum UploadTaskStatus
    {
        /// <summary>
        /// The task's creation has finished and it waits for its files.
        /// </summary>
        Finished = 0
    }
}
