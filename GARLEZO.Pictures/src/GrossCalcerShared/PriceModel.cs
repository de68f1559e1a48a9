namespace GrossCalcerShared
{
    /// <summary>
    /// 价格包
    /// </summary>
    public class PriceModel
    {
        /// <summary>
        /// 范围标题
        /// </summary>
        public string PixelTitle { get; set; }


        /// <summary>
        /// CR 价格显示 [元/M]
        /// </summary>
        public string CR { get; set; }
        /// <summary>
        /// VR 价格显示 [元/M]
        /// </summary>
        public string VR { get; set; }
    }
}
