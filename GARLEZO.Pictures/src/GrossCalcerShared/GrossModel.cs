namespace GrossCalcerShared
{
    /// <summary>
    /// A bound of 0 means that side of the range is open.
    /// </summary>
    public class GrossModel
    {
        /// <summary>
        /// 像素总计  [单位 M]
        /// </summary>
        public int PixelTotalMEnd { get; set; }

        /// <summary>
        /// 像素总计  [单位 M]
        /// </summary>
        public int PixelTotalMBegin { get; set; }

        /// <summary>
        /// VR 价格 [单位 分]
        /// </summary>
        public long PriceVR { get; set; }

        /// <summary>
        /// CR 价格 [单位 分]
        /// </summary>
        public long PriceCR { get; set; }
    }
}
