namespace GARLEZO.Client.Services.WebSockets
{
    /// <summary>
    /// A change of the picture client's VIP level, pushed as "user.level"; the picture side of
    /// IVLevel2Changed.
    /// </summary>
    public interface IPLevel2Changed
    {
        int PictureLevel2 { get; }

        int PictureLevel2Type { get; }

        long PictureLevel2BeginTime { get; }

        long PictureLevel2EndTime { get; }
    }
}
