using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GARLEZO.Basic.Converters
{
    /// <summary>
    /// The inverse of a bool-to-visibility converter: true collapses, false or null shows. A menu
    /// group's children stay shown until its header is checked.
    /// </summary>
    public class NoBoolean2VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is Visibility v && v == Visibility.Visible);
        }
    }
}
