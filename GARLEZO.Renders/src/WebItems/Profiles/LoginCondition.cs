namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// Explicit codes 0 to 3, with Pass as 0.
    /// </summary>
    public enum LoginCondition
    {
        /// <summary>
        /// 成功
        /// </summary>
        Pass = 0,
        /// <summary>
        /// 账号已经过期
        /// </summary>
        Upgrade = 1,
        /// <summary>
        /// 机器信息不匹配
        /// </summary>
        MachineInfo = 2,
        /// <summary>
        /// 用户取消
        /// </summary>
        Cancel = 3
    }
}
