namespace GARLEZO.Renders.Services
{
    /// <summary>
    /// The line the service proposes for this machine's network (api/v1/geoip/isp, through
    /// GetIPServerTest); the settings show it beside the automatic line choice.
    /// </summary>
    public static class IPServer
    {
        private static readonly object locker = new object();
        private static bool asked;
        private static int autoLineCate;

        /// <summary>
        /// The proposed line as GetIPServerTest maps it (0: the default line). The first read asks
        /// the service; until it has answered, 0.
        /// </summary>
        public static int AutoLineCate
        {
            get
            {
                lock (locker)
                {
                    if (!asked)
                    {
                        asked = true;
                        var test = new GetIPServerTest();
                        test.Completed += (s, line) => autoLineCate = line;
                        test.Start();
                    }
                    return autoLineCate;
                }
            }
        }
    }
}
