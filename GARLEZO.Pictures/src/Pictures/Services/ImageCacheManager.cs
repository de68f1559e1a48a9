/*
 * Holds the most recent preview results in memory: one single bitmap, or a set of block bitmaps
 * keyed by index together with their frame data. Each Cache call replaces what was stored before,
 * the Has checks tell callers whether there is anything to reuse, and Clear drops everything and
 * forces a garbage collection.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using GARLEZO.Picture.Lib.Services.WebItems;

namespace GARLEZO.Pictures.Services
{
    /// <summary>
    /// 图像缓存管理
    /// </summary>
    public class ImageCacheManager
    {
        /// <summary>
        /// 单图画面缓存
        /// </summary>
        private BitmapSource _singleImageCache;

        /// <summary>
        /// 区块画面缓存
        /// </summary>
        private Dictionary<int, BitmapSource> _blockImagesCache;

        /// <summary>
        /// 区块帧数据缓存
        /// </summary>
        private List<RenderFrameDataModel> _frameDataCache;

        #region 公共方法

        /// <summary>
        /// 缓存单图
        /// </summary>
        public void CacheSingleImage(BitmapSource image)
        {
            _singleImageCache = null;
            _singleImageCache = image;
        }

        /// <summary>
        /// 获取缓存的单图
        /// </summary>
        public BitmapSource GetCachedSingleImage()
        {
            return _singleImageCache;
        }

        /// <summary>
        /// 缓存区块图像和帧数据
        /// </summary>
        public void CacheBlockImages(Dictionary<int, BitmapSource> blockImages, List<RenderFrameDataModel> frameDataList)
        {
            _blockImagesCache?.Clear();
            _blockImagesCache = null;
            _frameDataCache = null;

            // Empty or null input leaves the cache null, so HasBlockImagesCache then reports
            // false.
            if (blockImages != null && blockImages.Count > 0)
            {
                // The dictionary is copied, so later changes to the caller's dictionary do not
                // reach the cache. The bitmaps themselves are shared, not copied.
                _blockImagesCache = new Dictionary<int, BitmapSource>(blockImages);
            }

            if (frameDataList != null && frameDataList.Count > 0)
            {
                _frameDataCache = new List<RenderFrameDataModel>(frameDataList);
            }
        }

        /// <summary>
        /// 获取缓存的区块图像
        /// </summary>
        public Dictionary<int, BitmapSource> GetCachedBlockImages()
        {
            // This returns the cache's own dictionary. Changes made to it by a caller change the
            // cache.
            return _blockImagesCache;
        }

        /// <summary>
        /// 获取缓存的帧数据
        /// </summary>
        public List<RenderFrameDataModel> GetCachedFrameData()
        {
            return _frameDataCache;
        }

        /// <summary>
        /// 检查是否有单图缓存
        /// </summary>
        public bool HasSingleImageCache()
        {
            return _singleImageCache != null;
        }

        /// <summary>
        /// 检查是否有区块图像缓存
        /// </summary>
        public bool HasBlockImagesCache()
        {
            return _blockImagesCache != null && _blockImagesCache.Count > 0;
        }

        /// <summary>
        /// 清除所有缓存
        /// </summary>
        public void Clear()
        {
            _singleImageCache = null;
            _blockImagesCache?.Clear();
            _blockImagesCache = null;
            _frameDataCache?.Clear();
            _frameDataCache = null;
            // The full collection and the wait for finalizers both run on the calling thread and
            // block it until they finish.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        #endregion
    }
}
