/*
 * Shapes a page of redeem code history: total_page, total_count and the list of codes, each with
 * an id, the code and an activation time in milliseconds since the Unix epoch.
 */
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Profiles
{
    public class RedeemCodeHisModel
    {
        /// <summary>
        /// 总页数
        /// </summary>
        [Newtonsoft.Json.JsonProperty("total_page")]
        public int TotalPage { get; set; }

        /// <summary>
        /// 所有符合条件数据的数量
        /// </summary>
        [Newtonsoft.Json.JsonProperty("total_count")]
        public int TotalCount { get; set; }
        /// <summary>
        /// Bound through case-insensitive name matching to a key named list. It stays null if the
        /// reply has no such key.
        /// </summary>
        public List<RedeemCodeItem> List { get; set; }
    }

    public class RedeemCodeItem
    {

        public long Id { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// 激活时间 从1970年1月1日起经过的毫秒时间戳
        /// </summary>
        [Newtonsoft.Json.JsonProperty("activate_time")]
        public long ActiveTime { get; set; }

    }
}
