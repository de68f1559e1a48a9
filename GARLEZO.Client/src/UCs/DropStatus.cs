namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// State of a file drop area: waiting for a file, reading the file, or done with it.
    /// </summary>
    public enum DropStatus
    {
        Waiting,
        FileLoading,
        Complated,
    }
}
