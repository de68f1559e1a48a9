using CefSharp;
using System.Windows;

namespace GARLEZO.Client.Views
{
    /// <summary>
    /// Starts the browser engine that the pay and web pages show in.
    /// </summary>
    public static class ApplicationCefEx
    {
        public static void InitCef(this Application app)
        {
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(new CefSettings());
            }
        }
    }
}
