// Stand-in for the Chromium browser control (CefSharp), not the browser: the interfaces that the
// client's handlers implement or receive. The stand-in opens no popups, so it never calls a
// life-span handler.
namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
        bool IsDisposed { get; }
        bool IsPopup { get; }
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code);
    }

    public interface IWindowInfo
    {
    }

    public enum WindowOpenDisposition
    {
        Unknown,
    }

    public interface ILifeSpanHandler
    {
        bool DoClose(IWebBrowser browserControl, IBrowser browser);
        void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IWindowInfo windowInfo, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
    }
}
