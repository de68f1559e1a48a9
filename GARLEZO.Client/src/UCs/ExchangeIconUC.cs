/*
 * Declares a WPF control with no logic of its own that holds two dependency properties, a brush
 * and a boolean flag, for templates, styles or bindings to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLEZO.Client.Views.UCs
{
    class ExchangeIconUC : Control
    {
        /// <summary>
        /// The default is null, so no brush is set until one is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty IconStreamProperty = DependencyProperty.Register(nameof(IconStream), typeof(Brush), typeof(ExchangeIconUC), new PropertyMetadata(null));
        public Brush IconStream
        {
            get { return (Brush)this.GetValue(IconStreamProperty); }
            set { this.SetValue(IconStreamProperty, value); }
        }

        /// <summary>
        /// The default is true, so every instance starts with the flag on unless it is cleared.
        /// </summary>
        public static readonly DependencyProperty IsRunStoryboardProperty = DependencyProperty.Register(nameof(IsRunStoryboard), typeof(bool), typeof(ExchangeIconUC), new PropertyMetadata(true));

        public bool IsRunStoryboard
        {
            get { return (bool)this.GetValue(IsRunStoryboardProperty); }
            set { this.SetValue(IsRunStoryboardProperty, value); }
        }
    }
}
