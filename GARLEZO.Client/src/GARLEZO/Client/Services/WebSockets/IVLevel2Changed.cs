namespace GARLEZO.Client.Services.WebSockets
{
    /// <summary>
    /// A change of the video client's VIP level, pushed as "user.level": the level, its kind and
    /// the time stamps it runs between.
    /// </summary>
    public interface IVLevel2Changed
    {
        int VideoLevel2 { get; }

        int VideoLevel2Type { get; }

        long VideoLevel2BeginTime { get; }

        long VideoLevel2EndTime { get; }
    }
}
