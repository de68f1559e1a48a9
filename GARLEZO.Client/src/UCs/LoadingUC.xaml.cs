/*
 * Busy overlay with a spinning image: Show makes it visible and starts an endless one-second
 * rotation to 360 degrees on imgRotate, and Hide hides it and stops the rotation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// LoadingUC.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingUC : UserControl
    {
        public string LoadingText { get; set; }
        public LoadingUC()
        {
            InitializeComponent();
            this.Loaded += LoadingUC_Loaded;
        }

        private void LoadingUC_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a non-empty LoadingText set before Loaded replaces the text from XAML.
            if (!string.IsNullOrEmpty(LoadingText))
            {
                txtLoading.Text = LoadingText;
            }
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
            var da = new DoubleAnimation();
            da.Duration = TimeSpan.FromSeconds(1);
            da.To = 360;
            da.RepeatBehavior = RepeatBehavior.Forever;
            imgRotate.BeginAnimation(RotateTransform.AngleProperty, da);
        }

        public void Hide()
        {
            Visibility = Visibility.Hidden;
            // Passing null removes the animation, so the angle returns to its base value.
            imgRotate.BeginAnimation(RotateTransform.AngleProperty, null);
        }

    }
}
