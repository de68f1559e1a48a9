/*
 * Six input kinds, Normal first at zero, so an unset value means Normal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Effects;

namespace GARLEZO.Basic.Views
{
    public enum TextBoxExCate
    {
        Normal,
        Password,
        Float,
        Integer,
        Phone,
        Mail
    }
}
