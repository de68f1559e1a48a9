/*
 * Supplies a converter instance to XAML markup from a type given in the constructor; ProvideValue
 * creates it once per type name and reuses it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Markup;

namespace GARLEZO.Basic.Converters
{
    /// <summary>
    /// 可在XAML直接实例化的转换器
    /// </summary>
    public class XamlConverterExtension : MarkupExtension
    {
        private Type CurrentType;

        public XamlConverterExtension(Type type)
        {
            type.IsInstanceOfType(typeof(IValueConverter));
            CurrentType = type;
        }

        /// <summary>
        /// Static and shared by every extension, so each type name maps to one object.
        /// </summary>
        static Dictionary<string, object> staticConverterObjectMap = new Dictionary<string, object>();

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // With no type there is nothing to create, so markup receives null.
            if (CurrentType == null)
                return null;
            object res;
            if (!staticConverterObjectMap.TryGetValue(CurrentType.FullName, out res))
            {
                // Assembly.CreateInstance needs a parameterless constructor; only the first use of
                // a type creates it.
                staticConverterObjectMap[CurrentType.FullName] = res = CurrentType.Assembly.CreateInstance(CurrentType.FullName);
            }
            return res;
        }
    }
}
