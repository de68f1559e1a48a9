/*
 * Posts a password change as JSON. ChangePwdSenderModel uses Newtonsoft.Json JsonProperty
 * attributes, so Pwd and PwdNew are written under the server's password and passwordnew keys
 * rather than under their property names.
 */
using Newtonsoft.Json;
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Profiles
{
    /// <summary>
    /// 修改密码接口
    /// </summary>
    public class ChangePwdItem : ApiBasicItemJson<ChangePwdSenderModel>
    {
        public ChangePwdItem() : base()
        {
            Url = "api/v1/aaa/password/change";
        }
    }

    /// <summary>
    /// 修改密码设置项
    /// </summary>
    public class ChangePwdSenderModel
    {
        /// <summary>
        /// 旧密码
        /// </summary>
        [JsonProperty("password")]
        public string Pwd { get; set; }
        /// <summary>
        /// 新密码
        /// </summary>
        [JsonProperty("passwordnew")]
        public string PwdNew { get; set; }

    }
}
