using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 激活充值码
    /// </summary>
    public class ActivateRedeemCodeModel
    {
        /// <summary>
        /// 所属客户端 0：快炫
        /// </summary>
        public int AppType { get; set; }
        /// <summary>
        /// 充值码 
        /// </summary>
        public string Code { get; set; }
    }
}
