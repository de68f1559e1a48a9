/*
 * Declares a ContentControl with three dependency properties, a logo brush, a coupon id and a gray
 * flag, so XAML can set or bind them. The defaults are no brush, an empty id and gray off. The
 * class has no drawing code, so how they look is left to its style or template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARLEZO.Client.Views.UCs
{
	public class CouponBackgroundUC : ContentControl
	{
		public static readonly DependencyProperty LogoBrushProperty = DependencyProperty.Register("LogoBrush",typeof(Brush),typeof(CouponBackgroundUC),new PropertyMetadata(null));
		public Brush LogoBrush
		{
			get => GetValue(LogoBrushProperty) as Brush;
			set => SetValue(LogoBrushProperty, value);
		}

		public static readonly DependencyProperty CouponIdProperty = DependencyProperty.Register("CouponId", typeof(string), typeof(CouponBackgroundUC), new PropertyMetadata(""));
		public string CouponId
		{
			get => GetValue(CouponIdProperty) as string;
			set => SetValue(CouponIdProperty, value);
		}

		public static readonly DependencyProperty GrayStatusProperty = DependencyProperty.Register("GrayStatus", typeof(bool), typeof(CouponBackgroundUC), new PropertyMetadata(false));
		public bool GrayStatus
		{
			get => (bool)GetValue(GrayStatusProperty);
			set => SetValue(GrayStatusProperty, value);
		}



	}
}
