namespace GARLEZO.Renders.Services.Extends
{
    using GARLEZO.Basic.Services.Shell;
    using GARLEZO.Renders.Services.App;

    /// <summary>
    /// WX可用性数据模型
    /// </summary>
    internal class CallbackReturnModel
    { 
        public bool CanOpenWebSite { get; set; }
    }

    internal class WxCallbackModel
    {
        /// <summary>
        /// The argument is ignored; the result always reports that sites can be opened.
        /// </summary>
        public CallbackReturnModel Init(bool used)
        {
            return new CallbackReturnModel() { CanOpenWebSite = true };
        }

        /// <summary>
        /// Returns false only for a null or empty url; otherwise the start is requested and true is
        /// returned.
        /// </summary>
        public bool OpenWebSite(string title, string url, bool ask = true)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            // A single leading slash is a site-relative path and gets the default host prefixed;
            // "//" starts a protocol-relative address and is left unchanged.
            if (url.ToLower().StartsWith("/") && !url.ToLower().StartsWith("//"))
            {
                url = ConstText.DefaultAliyunHost + url;
            }

            WebSiteStart.Start(url, title, ask, false);
            return true;
        }
    }
}
