/*
 * Computes a live render price from an image's width and height. It picks a pixel-count tier from
 * the shared static defGrossList and multiplies that tier's per-megapixel price for the render
 * category by the megapixel count. CalcGross rounds that result to a whole number of fen.
 * GetPriceList turns the same tiers into display rows. defGrossList must be assigned before any of
 * these methods is called.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace GrossCalcerShared
{
    /// <summary>
    /// 实时报价工具类
    /// </summary>
    public static class GrossCalcer
    {
        /// <summary>
        /// Tier table. A bound of 0 leaves that side of the range open, and the first matching tier
        /// in list order wins, so list order decides between overlapping ranges.
        /// </summary>
        public static List<GrossModel> defGrossList;
        /// <summary>
        /// 实时计算费用 [单位 分]
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="renderCate"></param>
        /// <returns></returns>
        public static double CalcGrossDouble(int width,int height,RenderCate renderCate)
        {
            GrossModel grossModel = null;
            // Megapixel count as a double, e.g. 4000x3000 gives 12.0.
            double pixelM = width * height * 1.0 / 1000000;
            foreach (var item in defGrossList)
            {
                // A tier with both bounds 0 matches every size, so any tiers after it are never
                // reached.
                if (item.PixelTotalMBegin == 0 && item.PixelTotalMEnd == 0)
                {
                    grossModel = item; break;
                }
                else if (item.PixelTotalMBegin == 0)
                {
                    if (pixelM <= item.PixelTotalMEnd)
                    {
                        grossModel = item; break;
                    }
                    continue;
                }
                else if (item.PixelTotalMEnd == 0)
                {
                    if (pixelM > item.PixelTotalMBegin)
                    {
                        grossModel = item; break;
                    }
                    continue;
                }
                else if (pixelM <= item.PixelTotalMEnd && pixelM > item.PixelTotalMBegin)
                {
                    grossModel = item; break;
                }
                else
                {
                    continue;
                }
            }

            double total = 0;
            // Only CR and VR set the total; any other category returns 0.
            switch (renderCate)
            {
                case RenderCate.CR:
                    // Prices are fen per megapixel, e.g. PriceCR 150 at 12.0 M gives 1800.
                    total = grossModel.PriceCR * pixelM; break;
                case RenderCate.VR:
                    total = grossModel.PriceVR * pixelM; break;
            }

            return total;
        }

        /// <summary>
        /// 实时计算费用 (进位) [单位 分]
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="renderCate"></param>
        /// <returns></returns>
        public static long CalcGross(int width, int height, RenderCate renderCate)
        {
            var price = CalcGrossDouble(width, height, renderCate);
            // Rounds half up, e.g. 1234.5 becomes 1235 and 1234.49 becomes 1234.
            if (price - (long)price < 0.5)
            {
                return (long)price;
            }
            else
            {
                return (long)price + 1;
            }
        }

        /// <summary>
        /// 获取现在可用的所有价格
        /// </summary>
        /// <returns></returns>
        public static List<PriceModel> GetPriceList()
        {
            // The first row is a header carrying the CR and VR column labels.
            var priceList = new List<PriceModel>() { new PriceModel() { PixelTitle = "", VR = "VR", CR = "CR" } };
            foreach (var item in defGrossList)
            {
                string pixelTitle = "";
                // Each title follows the same open-bound rules that CalcGrossDouble uses for
                // matching.
                if (item.PixelTotalMBegin != 0 && item.PixelTotalMEnd != 0)
                {
                    pixelTitle = GetPixelM(item.PixelTotalMBegin) + "＜像素≤" + GetPixelM(item.PixelTotalMEnd);
                }
                else if (item.PixelTotalMBegin == 0 && item.PixelTotalMEnd == 0)
                {
                    pixelTitle = "像素";
                }
                else if (item.PixelTotalMBegin == 0)
                {
                    pixelTitle = "像素≤" + GetPixelM(item.PixelTotalMEnd);
                }
                else if (item.PixelTotalMEnd == 0)
                {
                    pixelTitle = "像素＞" + GetPixelM(item.PixelTotalMBegin);
                }
                priceList.Add(new PriceModel()
                {
                    PixelTitle = pixelTitle,
                    VR = PriceShow(item.PriceVR),
                    CR = PriceShow(item.PriceCR)
                });
            }

            // A count of 2 means there is exactly one tier, so the header row is dropped and only
            // that tier's row is returned.
            if (priceList.Count == 2)
            {
                priceList.RemoveAt(0);
            }

            return priceList;
        }

        private static string PriceShow(long price)
        {
            // Converts fen to yuan with at most two decimals, e.g. 150 becomes "1.5元/M".
            return (price * 1.0 / 100).ToString("0.##")+ "元/M";
        }

        private static string GetPixelM(int pixel)
        {
            // A zero bound gives an empty string, otherwise a value such as 12 becomes "12M".
            if (pixel == 0)
            {
                return string.Empty;
            }
            return pixel.ToString() + "M";
        }
    }
}
