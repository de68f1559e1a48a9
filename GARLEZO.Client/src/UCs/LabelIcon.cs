/*
 * Content control used as a small text badge. It adds a corner radius, defaulting to 2 on every
 * corner, and a hover border brush as dependency properties so templates and styles can bind to
 * them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLEZO.Client.Views.UCs
{
    public class LabelIcon : ContentControl
    {
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(LabelIcon), new PropertyMetadata(new CornerRadius(2)));

        public Brush HOverBorderBrush
        {
            get { return (Brush)GetValue(HOverBorderBrushProperty); }
            set { SetValue(HOverBorderBrushProperty, value); }
        }

        /// <summary>
        /// Defaults to null; DetailRefundedItem sets a hover color on each badge it creates.
        /// </summary>
        public static readonly DependencyProperty HOverBorderBrushProperty =
            DependencyProperty.Register("HOverBorderBrush", typeof(Brush), typeof(LabelIcon), new PropertyMetadata(null));

    }
}
