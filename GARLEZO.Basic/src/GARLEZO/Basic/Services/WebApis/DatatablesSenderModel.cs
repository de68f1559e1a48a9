using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// Request of a server-side table page: rows Start .. Start+Length-1, filtered by the
    /// columns' search values and operators and sorted by Order.
    /// </summary>
    public class DatatablesSenderModel
    {
        [JsonProperty("start")]
        public int Start { get; set; }

        [JsonProperty("length")]
        public int Length { get; set; }

        [JsonProperty("columns")]
        public List<ColumnModel> Columns { get; set; }

        [JsonProperty("order")]
        public List<OrderModel> Order { get; set; }

        [JsonProperty("search")]
        public SearchModel Search { get; set; }
    }

    /// <summary>
    /// A column of the table; Search keeps rows whose value equals its text, Operator compares.
    /// </summary>
    public class ColumnModel
    {
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("searchable")]
        public bool Searchable { get; set; }

        [JsonProperty("orderable")]
        public bool Orderable { get; set; }

        [JsonProperty("search")]
        public SearchModel Search { get; set; }

        /// <summary>
        /// Comparisons such as GE/LE with a value.
        /// </summary>
        [JsonProperty("operator", NullValueHandling = NullValueHandling.Ignore)]
        public List<OperatorModel> Operator { get; set; }

        public static ColumnModel CreateColumn(string data, bool orderable = false, bool searchable = false, string searchValue = "")
        {
            return new ColumnModel
            {
                Data = data,
                Orderable = orderable,
                Searchable = searchable,
                Search = new SearchModel(searchValue)
            };
        }
    }

    /// <summary>
    /// A comparison on a column: Name is GE, LE, GT, LT or EQ (any case).
    /// </summary>
    public class OperatorModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Sort by the column at index Column, in direction dir.
    /// </summary>
    public class OrderModel
    {
        [JsonProperty("column")]
        public int Column { get; set; }

        /// <summary>
        /// The same as Column.
        /// </summary>
        [JsonIgnore]
        public int column { get => Column; set => Column = value; }

        [JsonIgnore]
        public OrderType dir { get; set; }

        /// <summary>
        /// The direction as the service reads it, "asc" or "desc".
        /// </summary>
        [JsonProperty("dir")]
        private string DirText { get => dir == OrderType.asc ? "asc" : "desc"; set => dir = value == "asc" ? OrderType.asc : OrderType.desc; }

        /// <summary>
        /// The first column, newest first.
        /// </summary>
        public static List<OrderModel> BuildDefaultOrderList()
        {
            return new List<OrderModel> { new OrderModel { Column = 0, dir = OrderType.desc } };
        }
    }

    /// <summary>
    /// A search text; empty matches everything.
    /// </summary>
    public class SearchModel
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("regex")]
        public bool Regex { get; set; }

        public SearchModel()
        {
        }

        public SearchModel(string value)
        {
            Value = value;
        }
    }
}
