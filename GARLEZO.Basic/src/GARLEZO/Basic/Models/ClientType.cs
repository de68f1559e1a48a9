namespace GARLEZO.Basic.Models
{
    /// <summary>
    /// What IApp.GetClientType() returns.
    /// </summary>
    public static class ClientType
    {
        public const int Video = 0;
        public const int Picture = 1;
        /// <summary>
        /// The scene (animation) client, that is the video client.
        /// </summary>
        public const int SCENEClient = Video;
        /// <summary>
        /// The client that installs plugins into 3ds Max, Maya and Cinema 4D: the video client.
        /// </summary>
        public const int MAX = Video;
    }
}
