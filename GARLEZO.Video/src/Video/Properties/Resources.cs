namespace GARLEZO.Video.Properties
{
    /// <summary>
    /// The video client's resource texts. The task detail window names it (as UI) but reads no
    /// text from it yet.
    /// </summary>
    internal static class Resources
    {
    }
}
