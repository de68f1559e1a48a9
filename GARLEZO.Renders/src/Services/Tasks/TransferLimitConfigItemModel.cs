using System.Collections.Generic;

namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// DataCenters, Weeks and Months start as null rather than empty, because nothing here
    /// initializes them, so check for null before iterating. Begin, End and Speed likewise accept
    /// any int, negatives included.
    /// </summary>
    public class TransferLimitConfigItemModel
    {
        /// <summary>
        /// 开始时间（minutes）
        ///<para>当type != 1时： begin值为 星期或月份数据。1代表星期一，1代表1月 此种情况下无需去推送执行配置的具体（年，月 ，日）只会按照 星期一~星期天 或 1~12月执行。</para>
        /// </summary>
        public int Begin { get; set; }

        /// <summary>
        /// 结束时间（minutes）
        /// <para>当type != 1时： 此种情况下无需去推送执行配置的具体（年，月 ，日）只会按照 星期一~星期天 或 1~12月执行。</para>
        /// </summary>
        public int End { get; set; }

        /// <summary>
        /// 速度 单位 KB
        /// </summary>
        public int Speed { get; set; }

        /// <summary>
        /// 标识（活动类型）。【多选】：1每天，2每周， 3每月 PS:取消现在改成1每天
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 是否开启活动
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// 数据中心ID列表
        /// </summary>
        public List<int> DataCenters { get; set; }

        /// <summary>
        /// 星期
        /// </summary>
        public List<int> Weeks { get; set; }

        /// <summary>
        /// 月
        /// </summary>
        public List<int> Months { get; set; }
    }
}
