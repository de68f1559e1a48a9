namespace GARLEZO.Basic.Services.WebApis
{
    public interface IPageListItem
    {
        /// <summary>
        /// 请求的URL
        /// </summary>
        string Url { get; set; }

        /// <summary>
        /// 默认的数据中心
        /// </summary>
        int? DataCenter
        {
            get;
            set;
        }

        /// <summary>
        /// 发送过去的数据
        /// </summary>
        DatatablesSenderModel SendData { get; set; }

        /// <summary>
        /// 根据上一页进行加载的页的年份
        /// </summary>
        int Year { get; set; }

        /// <summary>
        /// 根据上一页进行加界的页的月份
        /// </summary>
        int Month { get; set; }

        /// <summary>
        /// 设置是否是历史页
        /// </summary>
        /// <param name="his"></param>
        void SetHistory(bool his);
    }
}
