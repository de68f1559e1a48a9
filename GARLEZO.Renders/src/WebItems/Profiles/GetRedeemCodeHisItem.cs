/*
 * Requests one page of redeem code history into RedeemCodeHisModel, with DataCenter set to -1.
 * Page and Count are not stored in fields. They read and write the request parameters page and
 * count, so whatever is set is sent as strings.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 获取充值码历史
    /// </summary>
    public class GetRedeemCodeHisItem : ApiBasicItem<ApiResultBasic<RedeemCodeHisModel>> 
    {
        /// <summary>
        /// 数据集合的页码，从1开始
        /// </summary>
        public string Page
        {
            // Returns whatever GetParamter gives for page; the property holds no state of its own.
            get { return GetParamter("page"); }
            set { SetParamter("page", value); }
        }
        /// <summary>
        /// 数据集合的数量
        /// </summary>
        public string Count
        {
            get { return GetParamter("count"); }
            set { SetParamter("count", value); }
        }

        public GetRedeemCodeHisItem() : base() {
            DataCenter = -1;
            Url = "api/v1/pay/redeemcode/history";
        }
    }
}
