// Stand-in for the web-view engine loader of the client, not a browser engine: nothing is fetched,
// so no download progress is ever raised and no engine assembly is resolved.
using System;
using System.Reflection;

namespace GARLEZO.WebView.Share
{
    public static class WebView
    {
        /// <summary>
        /// Query text that the loader appends to the pages it opens.
        /// </summary>
        public static string AppendParamter { get; set; }

        /// <summary>
        /// Percent of the engine download done.
        /// </summary>
        public static event EventHandler<int> DownloadProcessChanged;

        /// <summary>
        /// Finds the engine's assemblies for the AppDomain; with no engine there is none to give.
        /// </summary>
        public static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return null;
        }
    }
}
