/*
 * Opens one fixed web page through WebSiteStart, without a confirmation prompt.
 */
using GARLEZO.Basic.Services.Shell;

namespace GARLEZO.Basic.Services.Third
{
    public class WeChat
    {
        public void Call()
        {
            WebSiteStart.Start("https://work.weixin.qq.com/kfid/YOUR_KF_ID", "");
        }
    }
}
