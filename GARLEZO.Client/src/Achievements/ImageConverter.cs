/*
 * Turns an AchievementVM into the image shown for it by loading ImageUrl as a BitmapImage, and
 * makes it grayscale for status 3 or 4. A null value, a different type or an empty URL is logged
 * and yields null, which leaves the bound image empty. Any exception during setup is logged with
 * its details and also yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

namespace GARLEZO.Client.Views.Achievements
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // 空值检查
                if (value == null)
                {
                    SolreRa.Shared.Recorder.Logger.Verbose.LogV("【成就图片】转换器收到null值");
                    return null;
                }

                // 类型检查
                var vm = value as AchievementVM;
                if (vm == null)
                {
                    SolreRa.Shared.Recorder.Logger.Verbose.LogFastV("【成就图片】转换器收到非AchievementVM类型", value.GetType().FullName);
                    return null;
                }

                // URL检查
                if (string.IsNullOrEmpty(vm.ImageUrl))
                {
                    SolreRa.Shared.Recorder.Logger.Verbose.LogFastV("【成就图片】ImageUrl为空", "成就:" + vm.Title);
                    return null;
                }

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // RelativeOrAbsolute accepts either a full URL or a relative path in ImageUrl. A
                // malformed string throws here and is handled by the catch.
                bitmap.UriSource = new Uri(vm.ImageUrl, System.UriKind.RelativeOrAbsolute);
                bitmap.CacheOption = BitmapCacheOption.Default;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // Reuses a cached copy of a remote image when one exists instead of requesting it
                // again.
                bitmap.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(
                    System.Net.Cache.RequestCacheLevel.CacheIfAvailable);
                bitmap.EndInit();
                // Status 3 and 4 get a grayscale copy made by converting the loaded bitmap to
                // Gray32Float. Every other status gets the color bitmap.
                if (vm.Status == 3 || vm.Status == 4)
                {
                    var grayBitmap = new FormatConvertedBitmap();
                    grayBitmap.BeginInit();
                    grayBitmap.Source = bitmap;
                    grayBitmap.DestinationFormat = PixelFormats.Gray32Float;
                    grayBitmap.EndInit();
                    return grayBitmap;
                }
                return bitmap;
            }
            catch (Exception ex)
            {
                // The try block's vm is out of scope here, so the cast is repeated. It may be
                // null, so each logged field falls back to a placeholder.
                var vm = value as AchievementVM;
                SolreRa.Shared.Recorder.Logger.Error.LogFast("【成就图片】图片加载失败",
                    new SolreRa.Shared.Recorder.LoggerArgs(
                        "图片URL:" + (vm?.ImageUrl ?? "null"),
                        "成就名称:" + (vm?.Title ?? "unknown"),
                        $"成就状态:{vm?.Status ?? -1}",
                        "错误类型:" + ex.GetType().Name,
                        "错误信息:" + ex.Message,
                        "HRESULT:" + (ex.HResult != 0 ? $"0x{ex.HResult:X8}" : "无")));
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
