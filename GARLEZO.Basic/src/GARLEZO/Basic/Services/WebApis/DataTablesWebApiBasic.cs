using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// A page of a server-side table: SendData (offset, length, columns, order) is posted as JSON
    /// and the reply carries the rows and the filtered row count.
    /// </summary>
    public class DataTablesWebApiBasic<T> : ApiBasicItem<DataTablesResult<List<T>>>
    {
        public DatatablesSenderModel SendData { get; set; }

        public DataTablesWebApiBasic()
        {
            Method = "POST";
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            WriteBody(request, "application/json; charset=utf-8", JsonConvert.SerializeObject(SendData));
        }
    }
}
