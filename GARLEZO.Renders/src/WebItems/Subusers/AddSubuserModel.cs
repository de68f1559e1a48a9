using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Subusers
{
    /// <summary>
    /// 添加子账户实体类
    /// </summary>
    public class AddSubuserModel
    {
        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        /// <summary>
        /// 绑定的手机号
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }
        /// <summary>
        /// 登录密码
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }
        /// <summary>
        /// 图片额度
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? PictureQuota { get; set; }

        /// <summary>
        /// 视频额度
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? VideoQuota { get; set; }
        /// <summary>
        /// 只有提交添加账户时需要
        /// 验证码：预留，提交添加账户内容时，需要手机接收的验证码
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SMSCode { get; set; }

        /// <summary>
        /// 只有提交添加账户时需要
        /// 是否使用代金券：0为不使用代金券；1为使用代金券
        /// </summary>
        [JsonProperty("use_coupon")]
        public bool UseCoupon { get; set; }
    }
}
