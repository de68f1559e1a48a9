// Stand-in for the Chromium browser control (CefSharp), not the browser: no engine is started.
// Initialize only records that the host asked for it; the cookie manager keeps cookies in memory.
namespace CefSharp
{
    public static class Cef
    {
        static readonly CookieManager globalCookieManager = new CookieManager();

        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            IsInitialized = true;
            return true;
        }

        public static ICookieManager GetGlobalCookieManager()
        {
            return globalCookieManager;
        }
    }

    public class CefSettings
    {
    }
}
