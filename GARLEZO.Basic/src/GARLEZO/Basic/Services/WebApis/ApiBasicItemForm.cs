using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// A POST whose body is the form fields, apart from the query parameters; the reply carries
    /// data of type TResult.
    /// </summary>
    public class ApiBasicItemForm<TResult> : ApiBasicItem<ApiResultBasic<TResult>>
    {
        private readonly Dictionary<string, string> formParamters = new Dictionary<string, string>();

        public ApiBasicItemForm()
        {
            Method = "POST";
        }

        protected string GetFormParamter(string key)
        {
            return formParamters.TryGetValue(key, out var v) ? v : null;
        }

        protected void SetFormParamter(string key, string value)
        {
            formParamters[key] = value;
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            var body = string.Join("&", formParamters.Select(m => WebUtility.UrlEncode(m.Key) + "=" + WebUtility.UrlEncode(m.Value ?? "")));
            WriteBody(request, "application/x-www-form-urlencoded", body);
        }
    }
}
