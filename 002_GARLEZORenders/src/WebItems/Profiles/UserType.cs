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
    }
}
