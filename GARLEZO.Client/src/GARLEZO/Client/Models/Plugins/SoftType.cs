namespace GARLEZO.Client.Models.Plugins
{
    /// <summary>
    /// The 3D program a plugin is installed into; the numbers are those of RenderSoftType.
    /// </summary>
    public enum SoftType
    {
        Max = 0,
        Maya = 1,
        C4D = 2,
    }
}
