/*
 * Finds a downloadable file's size with a HEAD request, building the URL from the given path and
 * turning the response's Content-Length into the result.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services;
using System.Net;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class QueryFileInfoItem : ApiBasicItem<ApiResultBasic<long>>
    {
        public QueryFileInfoItem(string path)
        {
            Method = "HEAD";
            Url = "api/v1/quavera/task/download";
            // Empty segments are dropped, so leading, trailing or doubled slashes collapse. Each
            // segment is encoded on its own so the slashes between them survive.
            var paths = path.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach(var _path in paths)
            {
                Url += "/" + WebUtility.UrlEncode(_path);
            }
            // WebUtility.UrlEncode turns a space into '+' and a literal '+' into %2B, so this swap
            // changes only spaces. For example, "my file/a+b.png" becomes "/my%20file/a%2Bb.png".
            Url = Url.Replace("+", "%20");
        }
        protected override void ReadResponse(System.Net.HttpWebResponse response)
        {
            // A JSON content type means the server answered with a message instead of the file, so
            // completion fires with a null result.
            if (response.ContentType.ToLower().StartsWith("application/json"))
            {
                UpdateResult(null);
                DoComplate(new ApiEventArgs<ApiResultBasic<long>>(null, response.Headers, response.Cookies, "", HttpStatusCode.OK));
                return;
            }
            // HttpWebResponse reports -1 here when the response has no Content-Length header.
            long size = response.ContentLength;
            ApiResultBasic<long> apiResult = new ApiResultBasic<long>()
            {
                Data = size,
            };
            UpdateResult(apiResult);
            DoComplate(new ApiEventArgs<ApiResultBasic<long>>(apiResult, response.Headers, response.Cookies, "", HttpStatusCode.OK));
        }
    }
}
