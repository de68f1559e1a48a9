using Newtonsoft.Json;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Page of a server-side table: the rows in "data" and the number of rows that match the
    /// filter in "recordsFiltered".
    /// </summary>
    public class DataTablesResult<T> : ApiResultBasic<T>
    {
        [JsonProperty("recordsFiltered")]
        public long RecordsFiltered { get; set; }
    }
}
