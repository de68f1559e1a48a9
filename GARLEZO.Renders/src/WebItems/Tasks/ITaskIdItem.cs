namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Exposes a task id read-only.
    /// </summary>
    public interface ITaskIdItem
    {
        long TaskId { get; }
    }
}
