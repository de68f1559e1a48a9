namespace GARLEZO.Renders.Models.Tasks
{
    /// <summary>
    /// Night mode switch with a Mode value.
    /// </summary>
    public interface ITaskNightMode
    {
        bool IsNightMode { get; set; }

        int Mode { get; set; }
    }
}
