namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 添加子账户时需要输入的短信验证码实体类
    /// </summary>
    class AddSubuserSmsCodeModel
    {
        /// <summary>
        /// 绑定的手机号
        /// </summary>
        public string SubAccountPhone { get; set; }
    }
}
