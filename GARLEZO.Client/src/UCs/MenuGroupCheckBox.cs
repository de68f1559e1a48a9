/*
 * Check box used as a collapsible group header in the left menu, adding an Icon geometry that is
 * null by default and is filled from the group model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLEZO.Client.Views.UCs
{
    class MenuGroupCheckBox : CheckBox
    {
        #region DependencyProperty
        public Geometry Icon
        {
            get { return (Geometry)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(Geometry), typeof(MenuGroupCheckBox), new PropertyMetadata(null));
        #endregion


    }
}
