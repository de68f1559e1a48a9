/*
 * Runs a WPF value converter or multi-value converter outside a binding. Each call creates a new
 * converter instance and casts its result to the requested type.
 */
namespace GARLEZO.Basic.Services.Extends
{
    using System;
    using System.Text;
    using System.Windows.Data;

    public static  class ConverterEx
    {
        public static TConverterTo ToConvert<TConverterTo , TConverterClass>(object value) where TConverterClass : IValueConverter,new()
        {
            // Target type, parameter and culture are passed as null, so the converter must accept
            // null for them. A result that is not a TConverterTo throws InvalidCastException.
            return (TConverterTo)new TConverterClass().Convert(value, null, null, null);
        }

        public static TConverterTo ToConvert<TConverterTo, TConverterClass>(object[] values) where TConverterClass: IMultiValueConverter, new()
        {
            return (TConverterTo)new TConverterClass().Convert(values, null, null, null);
        }

    }
}
