using System.Collections.Generic;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Text shown for an error code.
    /// </summary>
    public static class ErrorCodeMapToMsg
    {
        /// <summary>
        /// The caller's text for the code if it has one, else the code itself.
        /// </summary>
        public static string GetErrorMsg(int code, Dictionary<int, string> overrides)
        {
            if (overrides != null && overrides.TryGetValue(code, out var msg))
            {
                return msg;
            }
            return "操作失败，错误码：" + code;
        }
    }
}
