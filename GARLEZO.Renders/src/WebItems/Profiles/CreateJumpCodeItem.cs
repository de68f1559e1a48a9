using GARLEZO.Basic.Services.WebApis;
using System;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 创建页面跳转码项
    /// </summary>
    public class CreateJumpCodeItem : ApiBasicItem<ApiResultBasic<string>>
    {
        /// <summary>
        /// 要跳转的网站url
        /// </summary>
        public string WebSiteUrl { get; set; }

        /// <summary>
        /// 页面跳转完成后打开网站的回调
        /// 有两个参数依次为 网站url 和 最终的跳转链接
        /// </summary>
        public Action<string,string> OpenWebSite { get; set; }

        /// <summary>
        /// Requests a token for the jump. WebSiteUrl and OpenWebSite are not sent with the request;
        /// they are held for the caller's use of the result.
        /// </summary>
        public CreateJumpCodeItem():base() {
            Url = "/api/v1/aaa/token/create";
        }
    }
}
