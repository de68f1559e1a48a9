/*
 * One-way WPF value converter: a long is shown divided by 50 with integer division (e.g. 149
 * becomes 2), and any other value becomes an empty string.
 */
using System;
using System.Windows.Data;

namespace GARLEZO.Client.Views.UCs
{
    public class BPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is long v)
                return v / 50;
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
