namespace GARLEZO.Client.Services.WebSockets
{
    /// <summary>
    /// A change of the video client's (old) level, pushed as "user.level".
    /// </summary>
    public interface IVLevelChanged
    {
        int VideoLevel { get; }
    }
}
