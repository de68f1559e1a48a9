using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARLEZO.Pictures.Services
{
    /// <summary>
    /// 渲染信息处理器
    /// Render Information Processor
    /// 负责处理自定义渲染信息，包括参数排序和分类处理
    /// Responsible for processing custom render information, including parameter sorting and category processing
    /// </summary>
    public class RenderInfoProcessor
    {
        /// <summary>
        /// 从custom字段中提取Order_list顺序配置
        /// Extract Order_list order configuration from custom field
        /// </summary>
        /// <param name="custom">custom字段数据 / Custom field data</param>
        /// <returns>分类顺序配置，如果没有则返回null / Category order configuration, null if not present</returns>
        public Dictionary<string, List<string>> ExtractOrderList(Dictionary<string, Dictionary<string, object>> custom)
        {
            // Order_list is a reserved category: it holds ordering data and is never shown as a
            // category of its own.
            if (custom == null || !custom.ContainsKey("Order_list"))
                return null;

            // Any failure while reading or converting means "no ordering" rather than an error for
            // the caller.
            try
            {
                var orderListData = custom["Order_list"];
                var orderList = new Dictionary<string, List<string>>();

                foreach (var kvp in orderListData)
                {
                    // Values from Newtonsoft.Json deserialization arrive as JArray; other
                    // enumerables are handled in the next branch.
                    if (kvp.Value is JArray jArray)
                    {
                        orderList[kvp.Key] = jArray.ToObject<List<string>>();
                    }
                    else if (kvp.Value is System.Collections.IEnumerable enumerable)
                    {
                        orderList[kvp.Key] = enumerable.Cast<object>()
                            .Select(o => o?.ToString())
                            .Where(s => !string.IsNullOrEmpty(s))
                            .ToList();
                    }
                }

                // An empty result comes back as null, the same as having no Order_list.
                return orderList.Count > 0 ? orderList : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 按照配置的顺序对参数进行排序
        /// Sort parameters according to configured order
        /// </summary>
        /// <param name="parameters">原始参数字典 / Original parameter dictionary</param>
        /// <param name="paramOrder">参数顺序列表 / Parameter order list</param>
        /// <returns>排序后的参数字典 / Sorted parameter dictionary</returns>
        public Dictionary<string, object> SortParametersByOrder(Dictionary<string, object> parameters, List<string> paramOrder)
        {
            // With no order list the input dictionary itself is returned, not a copy.
            if (parameters == null || paramOrder == null)
                return parameters;

            // The result relies on Dictionary enumerating in insertion order when nothing is
            // removed. For example, order [b, a] over {a, c, b} gives b, a, c.
            var sortedParams = new Dictionary<string, object>(parameters.Count);

            foreach (var paramName in paramOrder)
            {
                // Names in the order list that have no parameter are skipped. A name listed twice
                // keeps its first position.
                if (parameters.TryGetValue(paramName, out object value))
                {
                    sortedParams[paramName] = value;
                }
            }

            // Parameters missing from the order keep their original relative order after the
            // listed ones.
            foreach (var param in parameters)
            {
                if (!sortedParams.ContainsKey(param.Key))
                    sortedParams[param.Key] = param.Value;
            }

            return sortedParams;
        }

        /// <summary>
        /// 处理自定义渲染信息，按照分类进行分组和排序
        /// Process custom render information, group and sort by categories
        /// </summary>
        /// <param name="custom">自定义信息字典 / Custom information dictionary</param>
        /// <returns>处理后的分类列表 / Processed category list</returns>
        public List<KeyValuePair<string, Dictionary<string, object>>> ProcessCustomInfo(Dictionary<string, Dictionary<string, object>> custom)
        {
            if (custom == null || custom.Count == 0)
                return new List<KeyValuePair<string, Dictionary<string, object>>>();

            var orderList = ExtractOrderList(custom);

            // Empty and null categories are dropped. OrderBy is stable, so unlisted categories
            // keep their input order.
            var sortedCategories = custom
                .Where(kvp => kvp.Key != "Order_list" && kvp.Value != null && kvp.Value.Count > 0)
                .OrderBy(kvp =>
                {
                    int index = Array.IndexOf(CustomCategoryOrder, kvp.Key);
                    // Unlisted categories get int.MaxValue, which places them after the four known
                    // categories.
                    return index >= 0 ? index : int.MaxValue;
                })
                .Select(kvp =>
                {
                    if (orderList != null && orderList.TryGetValue(kvp.Key, out var paramOrder))
                    {
                        var sortedParams = SortParametersByOrder(kvp.Value, paramOrder);
                        return new KeyValuePair<string, Dictionary<string, object>>(kvp.Key, sortedParams);
                    }
                    return kvp;
                })
                .ToList();

            return sortedCategories;
        }

        private static readonly string[] CustomCategoryOrder = { "Times", "Scene", "UHD Cache", "Performance" };
    }
}
