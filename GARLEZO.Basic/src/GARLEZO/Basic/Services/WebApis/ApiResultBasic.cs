using Newtonsoft.Json;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Reply of the service: {"error": code, 0 on success, "errormsg": text, "extra": sub-code}.
    /// </summary>
    public class ApiResultBasic : IApiResultBasic
    {
        [JsonProperty("error")]
        public int Code { get; set; }

        [JsonProperty("errormsg")]
        public string Msg { get; set; }

        [JsonProperty("extra")]
        public object ExtraMsg { get; set; }

        public bool IsSuccess()
        {
            return Code == 0;
        }

        /// <summary>
        /// The server's text, or a text for the code when it sent none.
        /// </summary>
        public string GetErrorMsg()
        {
            return string.IsNullOrEmpty(Msg) ? ErrorCodeMapToMsg.GetErrorMsg(Code, null) : Msg;
        }

        public string GetErrorCode()
        {
            return Code.ToString();
        }

        public string GetErrorMsgRaw()
        {
            return Msg;
        }
    }

    /// <summary>
    /// Reply with its "data".
    /// </summary>
    public class ApiResultBasic<T> : ApiResultBasic
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
