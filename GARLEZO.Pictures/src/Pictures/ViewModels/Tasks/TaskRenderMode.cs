namespace GARLEZO.Pictures.ViewModels.Tasks
{
    /// <summary>
    /// Render modes of a picture task (TaskVM.Mode) that the screens mark.
    /// </summary>
    public static class TaskRenderMode
    {
        /// <summary>
        /// Fast rendering at the high price; highlighted in the list until 02:00 the day after the
        /// task was created.
        /// </summary>
        public const int FastHighCost184 = 14;
    }
}
