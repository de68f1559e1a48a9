namespace GARLEZO.Renders.Models.Tasks
{
    /// <summary>
    /// Identity fields of a task; only Camera is writable.
    /// </summary>
    public interface ITaskBasic
    {
        long Id { get; }

        long Owner { get; }

        long CompanyId { get; }

        int DataCenter { get; }

        long CreateTime { get; }

        string Camera { get; set; }

        string ShowId { get; }
    }
}
