/*
 * Button subclass that adds three image dependency properties, one each for the normal, hovered
 * and pressed states, all defaulting to null. The class draws nothing itself; a style or template
 * has to bind to these properties for the images to appear.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLEZO.Client.Views.UCs
{
    public class IconButton : Button
    {
        public ImageSource NormalIcon
        {
            get { return (ImageSource)GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        /// <summary>
        /// Registering the property on IconButton lets styles and bindings target it. The CLR
        /// wrapper only calls GetValue and SetValue, and bindings bypass the wrapper.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            DependencyProperty.Register("NormalIcon", typeof(ImageSource), typeof(IconButton), new PropertyMetadata(null));

        public ImageSource HOverIcon
        {
            get { return (ImageSource)GetValue(HOverIconProperty); }
            set { SetValue(HOverIconProperty, value); }
        }

        public static readonly DependencyProperty HOverIconProperty =
            DependencyProperty.Register("HOverIcon", typeof(ImageSource), typeof(IconButton), new PropertyMetadata(null));

        public ImageSource PressedIcon
        {
            get { return (ImageSource)GetValue(PressedIconProperty); }
            set { SetValue(PressedIconProperty, value); }
        }

        public static readonly DependencyProperty PressedIconProperty =
            DependencyProperty.Register("PressedIcon", typeof(ImageSource), typeof(IconButton), new PropertyMetadata(null));

    }
}
