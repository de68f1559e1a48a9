using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.Services.Achieves
{
    /// <summary>
    /// 领取成就奖励
    /// </summary>
    public class GetCompletedRewardItem : ApiBasicItemJson<IdModel>
    {
        /// <summary>
        /// Posts an IdModel, which holds the achievement id, to claim that achievement's reward.
        /// </summary>
        public GetCompletedRewardItem()
        {
            Url = "api/v1/pay/achievement/claim";
        }
    }
}
