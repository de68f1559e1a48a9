namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// 普通
        /// </summary>
        Normal,
        /// <summary>
        /// 贴牌，自己的团队
        /// </summary>
        OEM,
        /// <summary>
        /// 企业
        /// </summary>
        CompanyMain,
        /// <summary>
        /// 子账号
        /// </summary>
        CompanySub,
        /// <summary>
        /// 代理商
        /// </summary>
        AgentMain,
        /// <summary>
        /// 子账号
        /// </summary>
        AgentSub,
        /// <summary>
        /// 挂靠的，区域代理商
        /// </summary>
        Agency,
        Vip,
        vip2,
        Partner_SendP,
        VoucherUser,
        优速渲染专享,
        DL_Big2,
        DL_Big3,
        DL_Big4,
        Pds,
        NonUploadBandwidth,
        D9_Video,
        // Names the screens use for the types above.
        User = Normal,
        Primary = Normal,
        Member = Normal,
        Corp = CompanyMain,
        Corporation = CompanyMain,
        Company = CompanyMain,
        Sub = CompanySub,
        SubUser = CompanySub,
        Subuser = CompanySub,
        Partner = AgentMain,
        Agent = AgentMain,
        Agent_Lvl1 = AgentMain,
        Channel = Agency,
        VIP = Vip,
        vip = Vip,
    }
}
