// Stand-in for the Chromium browser control (CefSharp), not the browser: the global cookie
// manager keeps the cookies it is given in memory, by domain and name.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface ICookieManager
    {
        Task<bool> SetCookieAsync(string url, Cookie cookie);
    }

    public class Cookie
    {
        public string Domain { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public DateTime? Expires { get; set; }
    }

    internal class CookieManager : ICookieManager
    {
        readonly Dictionary<string, Cookie> cookies = new Dictionary<string, Cookie>();

        public Task<bool> SetCookieAsync(string url, Cookie cookie)
        {
            // Like the browser, a cookie is set only for an absolute URL; without a domain of its
            // own it belongs to the URL's host.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return Task.FromResult(false);
            }
            var domain = string.IsNullOrEmpty(cookie.Domain) ? uri.Host : cookie.Domain;
            lock (cookies)
            {
                cookies[domain + "\n" + cookie.Name] = cookie;
            }
            return Task.FromResult(true);
        }
    }
}
