/*
 * Opens a web page through a CreateJumpCodeItem request that carries both the url and the open
 * callback; the static handlers read them back from sender. On failure the callback gets the plain
 * url twice. On success it gets a client-side.html link on the www or sandbox host, carrying the
 * returned data, the encoded target and the username, plus the target itself.
 */
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Net;
using System.Windows;

namespace GARLEZO.Renders.Services.WebSiteOpen
{
    public static class WebSiteWithLoginStatus
    {
        public static void WebSiteWithLoginStatusCallback(string url,Action<string,string> doWebSiteOpen)
        {
            var api = new CreateJumpCodeItem
            {
                WebSiteUrl = url,
                OpenWebSite = doWebSiteOpen
            };
            api.Errored += CreateJumpCodeItem_Errored;
            api.Complated += CreateJumpCodeItem_Complated;
            api.Start();

        }

        private static void CreateJumpCodeItem_Errored(object sender, ApiEventArgs<ApiResultBasic<string>> e)
        {
            var api = sender as CreateJumpCodeItem;
            api.OpenWebSite(api.WebSiteUrl, api.WebSiteUrl);
        }

        private static void CreateJumpCodeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<string>> e)
        {
            var counns = "www.cloudrender.example";
            if (IRenderAppEx.GetApp(Application.Current).IsSandBox)
            {
                counns = "sandbox2.cloudrender.example";
            }
            var api = sender as CreateJumpCodeItem;
            var uri = new Uri(api.WebSiteUrl);
            // A bare cloudrender.example host is rewritten to www before encoding, and that
            // rewritten url is also what the callback gets as its second argument.
            if (uri.Host == "cloudrender.example")
            {
                api.WebSiteUrl = uri.Scheme + "://" + "www.cloudrender.example" + uri.PathAndQuery + uri.Fragment;
            }
            var urlopen = $"https://{counns}/client-side.html?data={e.ResultData.Data}&path={WebUtility.UrlEncode(api.WebSiteUrl)}&username={IRenderAppEx.GetApp(Application.Current).CurrentUser.Username}";
            api.OpenWebSite(urlopen, api.WebSiteUrl);
        }
    }
}
