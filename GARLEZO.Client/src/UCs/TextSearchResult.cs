/*
 * One search hit: the matched model, its score, and its text split into alternating unmatched and
 * matched pieces.
 */
using System.Collections.Generic;

namespace GARLEZO.Client.Views.UCs
{
    public class TextSearchResult<TModel>
    {
        public TModel Model { get; set; }

        /// <summary>
        /// Higher ranks first; FuzzyTextSearch starts it at -1 for no match.
        /// </summary>
        public int Degree { get; set; }

        /// <summary>
        /// 原始文本
        /// </summary>
        public string RawText { get; set; }

        /// <summary>
        /// 查询结果分割列表，便数据源绑定UI显示，最后一个为未检索完剩余字符串
        /// </summary>
        public IList<string> SplitList { get; set; }
    }
}
