using System.Windows.Media;

namespace GARLEZO.Basic.Converters
{
    /// <summary>
    /// Brushes from web colour text such as "#14be83" or "#FF8C00" (also "#AARRGGBB").
    /// </summary>
    public static class WebColor2SolidColorBrush
    {
        public static SolidColorBrush FromWebColorToBrush(string color)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }
    }
}
