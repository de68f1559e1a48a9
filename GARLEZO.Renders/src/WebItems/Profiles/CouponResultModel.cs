using GARLEZO.Renders.Services.Renders;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// Base fields shared by claimable coupons and the user's own coupons.
    /// </summary>
    public class CouponResultModel
    {
        /// <summary>
        /// 代金券ID 从101开始
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 优惠券状态 0表示失效过期，1表示生效激活 2表示未激活
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 优惠券类型 ；0 抵现券 1 折扣券 2 渲染券
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 优惠券约束条件 对于不同类型的优惠券对应不同的约束条件
        /// </summary>
        public int CondRequired { get; set; }
        /// <summary>
        /// 优惠券有效期
        /// </summary>
        public long ValidDate { get; set; }
        /// <summary>
        /// 优惠券过期时间
        /// </summary>
        public long ExpiryDate { get; set; }
        /// <summary>
        /// 优惠券名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 0 2 券为最大抵现值 元为单位
        /// 1 为打折上限  元为单位
        /// 
        /// </summary>
        public int Amount { get; set; }
        /// <summary>
        /// 用于控制是否要弹窗提示多少钱的最低充值
        /// </summary>
        public int MinChargeValue { get; set; }
    }

    /// <summary>
    /// Adds a string CouponId alongside the inherited int Id.
    /// </summary>
    public class CanCouponResultModel : CouponResultModel
    {
        /// <summary>
		/// 代金券ID 
		/// </summary>
		public string CouponId { get; set; }
        /// <summary>
		/// 该账号是否是一注册登陆就自动获取的优惠券
		/// </summary>
		public bool AutoGet { get; set; }
        /// <summary>
		/// 客户端类型
		/// </summary>
		public int AppType { get; set; }
    }


    /// <summary>
    /// The user's own coupon. The inherited Id is the coupon id, and CoupondbId is the database id.
    /// </summary>
    public class MyCouponResultModel : CouponResultModel
    {
        /// <summary>
        /// 数据库中代金券ID
        /// </summary>
        public long CoupondbId { get; set; }

        /// <summary>
        /// 代金券属于谁，0表示属于代理商 1表示属于具体账户
        /// </summary>
        public int Owner { get; set; }

        /// <summary>
        /// 代金券属于谁的UID，0表示属于代理商
        /// </summary>
        public string OwnerName { get; set; }
        /// <summary>
        /// 代金券获取时间
        /// </summary>
        public long GotDate { get; set; }

        /// <summary>
        /// 优惠券充值到账户的日期 从20150821开始
        /// </summary>
        public int ChargeDate { get; set; }

        /// <summary>
        /// 0: 快炫 1:以太黑洞
        /// </summary>
        public int AppType { get; set; }

        /// <summary>
        /// 最终分发账户-如果为10000则表示由平台Admin统一分发
        /// </summary>
        public int Distributor { get; set; }

        /// <summary>
        /// 代金券来源：0代表平台（如平台手工发放），1代表代理，15代表充值赠送
        /// </summary>
        public int Source { get; set; }

        /// <summary>
        /// 抵用券目前可用的总量 支付成功后可用量会根据起需要进行扣除
        /// </summary>
        public int CurrentAmount { get; set; }
        /// <summary>
        /// Activated, CouponID, VipLevel and VipDays map by default name. CouponID is a separate
        /// string from the inherited Id.
        /// </summary>
        public bool Activated { get; set; }
        public string CouponID { get; set; }
        public int VipLevel { get; set; }
        public int VipDays { get; set; }

        /// <summary>
        /// 可激活总币数
        /// </summary>
        public int ActivateTransferCount { get; set; }
        /// <summary>
        /// 可转赠总币数
        /// </summary>
        public int TransferCount { get; set; }

        /// <summary>
        /// 不允许转赠
        /// </summary>
        public bool disabletransfer { get; set; }

        /// <summary>
        /// 0300时表示渲染码使用行为未知
        /// </summary>
        public int taskmode { get; set; }
    }
}
