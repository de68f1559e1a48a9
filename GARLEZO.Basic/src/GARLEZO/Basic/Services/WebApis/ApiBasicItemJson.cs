using Newtonsoft.Json;
using System.Net;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// A POST whose body is SendData as JSON; the reply carries no data.
    /// </summary>
    public class ApiBasicItemJson<TSend> : ApiBasicItem<ApiResultBasic>
    {
        public TSend SendData { get; set; }

        public ApiBasicItemJson()
        {
            Method = "POST";
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            WriteBody(request, "application/json; charset=utf-8", JsonConvert.SerializeObject(SendData));
        }
    }

    /// <summary>
    /// A POST whose body is SendData as JSON; the reply carries data of type TResult.
    /// </summary>
    public class ApiBasicItemJson<TResult, TSend> : ApiBasicItem<ApiResultBasic<TResult>>
    {
        public TSend SendData { get; set; }

        public ApiBasicItemJson()
        {
            Method = "POST";
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            WriteBody(request, "application/json; charset=utf-8", JsonConvert.SerializeObject(SendData));
        }
    }
}
