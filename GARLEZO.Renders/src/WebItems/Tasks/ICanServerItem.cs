namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Server number used by a transfer.
    /// </summary>
    public interface ICanServerItem
    {
        int Server { get; set; }
    }
}
