// Stand-in for the Chromium browser control (CefSharp.Wpf), not the browser: it fetches and
// renders nothing and runs no script. It shows the address it was given as text and, once the
// load has been asked for, raises FrameLoadEnd for that address (LoadError when the address is
// not an absolute URL), after Load has returned, as the browser does. Once disposed it raises
// nothing more.
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser, IDisposable
    {
        readonly IFrame mainFrame = new MainFrame();
        bool disposed;

        public string Address { get; private set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public void Load(string url)
        {
            Address = url;
            Content = url;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (disposed)
                {
                    return;
                }
                if (Uri.TryCreate(url, UriKind.Absolute, out _))
                {
                    FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(url));
                }
                else
                {
                    LoadError?.Invoke(this, new LoadErrorEventArgs("ERR_INVALID_URL"));
                }
            }));
        }

        public void Dispose()
        {
            disposed = true;
        }

        public IFrame GetMainFrame()
        {
            return mainFrame;
        }

        class MainFrame : IFrame
        {
            // No script engine: the script is not run.
            public void ExecuteJavaScriptAsync(string code)
            {
            }
        }
    }
}
