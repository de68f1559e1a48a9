using System;
using System.Globalization;
using System.Windows.Data;

namespace GARLEZO.Basic.Converters
{
    /// <summary>
    /// One-way converter of a whole model: a subclass only converts a TData to a TResult. A value
    /// that is not a TData gives GetDefault (the default of TResult unless a subclass says
    /// otherwise).
    /// </summary>
    public abstract class MConverterBasic<TData, TResult> : IValueConverter
    {
        public abstract TResult Convert(TData data);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TData data)
                return Convert(data);
            return GetDefault();
        }

        public virtual TResult GetDefault()
        {
            return default(TResult);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
