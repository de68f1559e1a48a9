// Stand-in for the Chromium engine loader of the client, not a browser engine: nothing is fetched,
// so no download progress is ever raised.
using System;

namespace GARLEZO.CEF.Shared
{
    public static class CEF
    {
        /// <summary>
        /// Percent of the engine download done.
        /// </summary>
        public static event EventHandler<int> DownloadProcessChanged;
    }
}
