/*
 * Sets no Url in its constructor; the 30-second request timeout is its only fixed setting.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// 获取下载文件hash断点失败的原因
    /// </summary>
    public class GetDownloadHashJsonItem : ApiBasicItemResultData<object>
    {
        public GetDownloadHashJsonItem():base()
        {
            RequestTimeout = 30 * 1000;
        }
    }
}
