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
        // Names the screens use for the types above, joined by what each use of them means.
        // Plain members get the balance reminders (TitleBar Member).
        Member = Normal,
        // The company account: it gives its sub-accounts quotas (SubuserDetailsRightUC Corp,
        // SubuserListUC Company), has no recharge (UserCenterUC Corp/SubUser, the video menu's
        // Corporation, the picture menu's User), lists its sub-accounts' tasks and is the main
        // account whose arrears stop its sub-accounts (TaskListUC Primary); both menus show it
        // the sub-account page (User in the video one, SubUser in the picture one).
        Primary = CompanyMain,
        User = CompanyMain,
        SubUser = CompanyMain,
        Corp = CompanyMain,
        Corporation = CompanyMain,
        Company = CompanyMain,
        // The company's sub-account, stopped by its main account's arrears (TaskListUC).
        Subuser = CompanySub,
        // The agent account: it funds its sub-accounts (SubuserListUC Agent), gets the balance
        // reminders (TitleBar Agent_Lvl1), so keeps recharge; both menus show it the sub-account
        // page (Sub in the video one, Channel in the picture one).
        Sub = AgentMain,
        Channel = AgentMain,
        Agent = AgentMain,
        Agent_Lvl1 = AgentMain,
        // The two types the title bar keeps from recharge: the video menu names one, the
        // picture menu the other.
        Partner = Partner_SendP,
        VIP = Vip,
        vip = Vip,
    }
}
