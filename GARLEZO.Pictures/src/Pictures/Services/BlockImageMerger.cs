/*
 * Joins block images side by side into one bitmap at the height of the tallest block. MergeBlocks
 * works out a per-block width, either from the original image size scaled to that height or from
 * the block bitmaps themselves, and scales the 8-pixel overlap by the same factor.
 * MergeImagesWithCrop draws each block at a fixed step, trims the overlap from the left of every
 * block after the first, and fills missing blocks with black. The drawing is rendered to a 96-DPI
 * bitmap, then shrunk to 4096 pixels wide when it is wider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GARLEZO.Pictures.Services
{
    /// <summary>
    /// 区块图像合并服务
    /// 负责将多个区块图像横向拼接成完整画面
    /// </summary>
    public class BlockImageMerger
    {
        // 最大显示宽度限制
        private const int MaxDisplayWidth = 4096;

        // 默认区块大小
        private const int DefaultBlockSize = 200;

        // 相邻区块重叠像素数（只对非第一个区块）
        private const int OverlapPixels = 8;

        /// <summary>
        /// 合并区块图像（中心对齐拼贴模式）
        /// </summary>
        /// <param name="blockImages">区块图像字典 (index, bitmap)</param>
        /// <param name="totalBlockCount">总区块数量</param>
        /// <param name="originalWidth">原图宽度（可选，0表示未知）</param>
        /// <param name="originalHeight">原图高度（可选，0表示未知）</param>
        /// <returns>合并后的位图</returns>
        public BitmapSource MergeBlocks(
            Dictionary<int, BitmapSource> blockImages,
            int totalBlockCount,
            int originalWidth = 0,
            int originalHeight = 0)
        {
            // A zero or negative count yields no image, even when blocks are supplied.
            if (totalBlockCount <= 0)
                return null;

            // 计算最大区块高度作为画布高度
            int canvasHeight = GetMaxBlockHeight(blockImages);

            // 计算缩放比例
            // 如果原图比画布大，需要缩放原图来适应画布
            double scale = (originalHeight > 0 && canvasHeight > 0)
                ? (double)canvasHeight / originalHeight
                : 1.0;

            // 计算必要的单块宽度（不重叠）
            // 根据原图宽度和区块数计算
            int blockWidth;
            // Example: original 1200x400, 6 blocks, tallest block 200 gives scale 0.5, so
            // blockWidth = round(1200 / 6 * 0.5) = 100 and the overlap = round(8 * 0.5) = 4.
            if (originalWidth > 0)
            {
                blockWidth = (int)Math.Round(originalWidth / (double)totalBlockCount * scale);
            }
            else
            {
                // 没有原图宽度时，根据区块尺寸推断
                blockWidth = CalculateBlockWidthFallback(blockImages, totalBlockCount);
            }

            // 重叠像素也需要缩放
            int overlapPixels = (int)Math.Round(OverlapPixels * scale);

            // 合并图像（裁剪重叠部分）
            var mergedImage = MergeImagesWithCrop(blockImages, totalBlockCount, canvasHeight, blockWidth, overlapPixels);

            // Null comes back when blockWidth is zero or less, for example a tiny original width
            // that rounds down to 0.
            if (mergedImage == null)
                return null;

            // 如果宽度超过限制，进行缩放
            if (mergedImage.PixelWidth > MaxDisplayWidth)
            {
                // Both axes are scaled, so the height shrinks by the same ratio as the width.
                return ScaleImage(mergedImage, MaxDisplayWidth);
            }

            return mergedImage;
        }

        /// <summary>
        /// 合并图像并裁剪重叠部分
        /// 非第一个区块向左裁剪重叠像素，然后直接拼接
        /// </summary>
        private BitmapSource MergeImagesWithCrop(
            Dictionary<int, BitmapSource> blockImages,
            int totalBlockCount,
            int canvasHeight,
            int blockWidth,
            int overlapPixels)
        {
            // Each block gets exactly blockWidth pixels, so the total width is blockWidth times
            // the count, with no overlap subtracted.
            if (totalBlockCount == 0 || blockWidth <= 0)
                return null;

            // 计算裁剪后的总宽度
            int totalWidth = blockWidth * totalBlockCount;

            var visual = new DrawingVisual();

            using (var dc = visual.RenderOpen())
            {
                for (int i = 0; i < totalBlockCount; i++)
                {
                    // 目标位置 - 直接拼接
                    int destX = i * blockWidth;

                    // Indices from 0 up to the count are looked up. Keys outside that range are
                    // ignored, and absent or null entries become black slots.
                    if (blockImages != null && blockImages.TryGetValue(i, out var blockImage) && blockImage != null)
                    {
                        // 计算裁剪区域：第一个区块不裁剪，其他区块左边裁剪重叠像素
                        int sourceLeft = (i == 0) ? 0 : overlapPixels;

                        // 裁剪图像
                        var croppedImage = CropImage(blockImage, sourceLeft, blockWidth);

                        // 垂直居中显示（画布高度 = 最终显示高度）
                        double y = Math.Max(0, (canvasHeight - croppedImage.PixelHeight) / 2.0);

                        // The rectangle uses the pixel size of the cropped bitmap. At 96 DPI,
                        // device-independent units equal pixels, so nothing is stretched. A crop
                        // narrower than blockWidth leaves the rest of its slot transparent.
                        dc.DrawImage(croppedImage, new Rect(destX, y, croppedImage.PixelWidth, croppedImage.PixelHeight));
                    }
                    else
                    {
                        // 空白方块 - 黑色
                        dc.DrawRectangle(
                            Brushes.Black,
                            null,
                            new Rect(destX, 0, blockWidth, canvasHeight));
                    }
                }
            }

            // 渲染到 BitmapSource
            if (totalWidth <= 0)
                return null;

            // Sizes above 16384 are clipped by RenderToBitmap, which cuts off the right or bottom
            // of the drawing rather than scaling it.
            return RenderToBitmap(visual, totalWidth, canvasHeight);
        }

        /// <summary>
        /// 裁剪图像
        /// </summary>
        /// <param name="source">源图像</param>
        /// <param name="cropLeft">左边裁剪像素数</param>
        /// <param name="targetWidth">目标宽度</param>
        /// <returns>裁剪后的图像</returns>
        private BitmapSource CropImage(BitmapSource source, int cropLeft, int targetWidth)
        {
            if (source == null)
                return null;

            // 确保裁剪区域在图像范围内
            int actualLeft = Math.Min(cropLeft, source.PixelWidth - 1);
            // Example: a 108-pixel block cropped at 8 with target 100 gives left 8, width 100. A
            // 50-pixel block gives left 8, width 42. The left edge is capped at width - 1, so at
            // least one column stays when the block is wide.
            int actualWidth = Math.Min(targetWidth, source.PixelWidth - actualLeft);

            // When nothing is trimmed, the original bitmap is returned instead of a CroppedBitmap.
            if (actualLeft == 0 && actualWidth == source.PixelWidth)
            {
                // 无需裁剪
                return source;
            }

            // 使用 CroppedBitmap 进行裁剪
            var croppedBitmap = new CroppedBitmap(
                source,
                new Int32Rect(actualLeft, 0, actualWidth, source.PixelHeight));
            // Freezing makes the bitmap read-only, so WPF can use it from threads other than the
            // one that created it.
            croppedBitmap.Freeze();
            return croppedBitmap;
        }

        /// <summary>
        /// 计算区块宽度（降级方案）
        /// </summary>
        private int CalculateBlockWidthFallback(Dictionary<int, BitmapSource> blockImages, int totalBlockCount)
        {
            if (blockImages == null || blockImages.Count == 0)
                return DefaultBlockSize;

            // 尝试从图像获取区块宽度
            for (int i = 1; i < totalBlockCount; i++)
            {
                // The first present non-first block wins. Those blocks carry the overlap on their
                // left, so a 208-pixel block 1 gives a width of 200.
                if (blockImages.TryGetValue(i, out var block) && block != null)
                {
                    // 对于非第一个区块，实际宽度包含了向左扩展的8px
                    return block.PixelWidth - OverlapPixels;
                }
            }

            // 尝试使用第一个区块的宽度
            if (blockImages.TryGetValue(0, out var firstBlock) && firstBlock != null)
            {
                // Block 0 has no overlap, so its full width is used as is.
                return firstBlock.PixelWidth;
            }

            // This is reached when only blocks at indices outside the range, or null ones, are
            // present.
            return DefaultBlockSize;
        }

        /// <summary>
        /// 获取最大区块高度
        /// </summary>
        private int GetMaxBlockHeight(Dictionary<int, BitmapSource> blockImages)
        {
            // With nothing usable the canvas falls back to 200 pixels high. A black slot then
            // fills the full 200.
            if (blockImages == null || blockImages.Count == 0)
                return DefaultBlockSize;

            var validImages = blockImages.Values
                .Where(img => img != null)
                .ToList();

            if (!validImages.Any())
                return DefaultBlockSize;

            // Because the canvas is the tallest block, the centring offset in MergeImagesWithCrop
            // is never negative for these blocks.
            return validImages.Max(img => img.PixelHeight);
        }

        /// <summary>
        /// 缩放图像
        /// </summary>
        private BitmapSource ScaleImage(BitmapSource source, int maxWidth)
        {
            if (source == null || source.PixelWidth <= maxWidth)
                return source;

            // Example: an 8192-pixel-wide image with a limit of 4096 gives scale 0.5.
            double scale = (double)maxWidth / source.PixelWidth;

            var transformedBitmap = new TransformedBitmap(source, new ScaleTransform(scale, scale));
            transformedBitmap.Freeze();
            return transformedBitmap;
        }

        /// <summary>
        /// 将 Visual 渲染为 BitmapSource
        /// </summary>
        private RenderTargetBitmap RenderToBitmap(DrawingVisual visual, int width, int height)
        {
            // 限制最大尺寸
            width = Math.Min(width, 16384);
            // 96 DPI makes one drawing unit equal one pixel, which the merge relies on when it
            // places blocks by pixel counts.
            height = Math.Min(height, 16384);

            var renderBitmap = new RenderTargetBitmap(
                width, height,
                96, 96,  // DPI
                PixelFormats.Pbgra32);

            // The visual must be fully drawn, with its RenderOpen context closed, before this
            // call, or the bitmap comes out empty or partial.
            renderBitmap.Render(visual);
            renderBitmap.Freeze();

            return renderBitmap;
        }
    }
}
