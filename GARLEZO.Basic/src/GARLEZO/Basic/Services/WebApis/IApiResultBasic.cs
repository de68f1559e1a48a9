/*
 * A call result that says whether it succeeded and gives its error message, code and raw message.
 */
using SolreRa;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

namespace GARLEZO.Basic.Services.WebApis
{
    public interface IApiResultBasic
    {
        bool IsSuccess();
        string GetErrorMsg();
        string GetErrorCode();
        string GetErrorMsgRaw();
    }
}
