namespace GARLEZO.Client.Services.WebSockets
{
    /// <summary>
    /// A change of the picture client's (old) level, pushed as "user.level"; the picture side of
    /// IVLevelChanged.
    /// </summary>
    public interface IPLevelChanged
    {
        int PictureLevel { get; }
    }
}
