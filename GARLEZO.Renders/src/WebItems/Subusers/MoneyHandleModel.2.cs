namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 分配/代理商回收子账户可用余额实体
    /// </summary>
    public class MoneyHandleModel
    {
        /// <summary>
        /// 子账户id
        /// </summary>
        public long SubAccountID { get; set; }
        /// <summary>
        /// 账户余额变化值（图片剩余量）
        /// </summary>
        public long BalancePicture { get; set; }
        /// <summary>
        /// 账户余额变化值（视频剩余量）
        /// </summary>
        public long BalanceVideo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; }
    }
}
