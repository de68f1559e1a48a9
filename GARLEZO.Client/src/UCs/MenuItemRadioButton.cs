/*
 * Defines a radio button for menus that carries three extra values: an icon geometry, a free-form
 * tail object, and an IContentUC. Icon and Tail are dependency properties, so XAML templates and
 * bindings can read and set them; UserControl is a plain property.
 */
using GARLEZO.Basic.Services.App;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLEZO.Client.Views.UCs
{
    class MenuItemRadioButton : RadioButton
    {
        /// <summary>
        /// The getter and setter only forward to the dependency property store, so values set by
        /// XAML, styles or bindings bypass these accessors.
        /// </summary>
        public Geometry Icon
        {
            get { return (Geometry)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Typed as object, so a tail can hold text, a number or any element the template chooses
        /// to show.
        /// </summary>
        public object Tail
        {
            get { return GetValue(TailProperty); }
            set { SetValue(TailProperty, value); }
        }

        public static readonly DependencyProperty IconProperty =
           DependencyProperty.Register("Icon", typeof(Geometry), typeof(MenuItemRadioButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TailProperty =
            DependencyProperty.Register("Tail", typeof(object), typeof(MenuItemRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// An ordinary CLR property with no change notification, so bindings will not see later
        /// changes to it.
        /// </summary>
        public IContentUC UserControl { get; set; }
    }
}
