/*
 * A templated control with its own default style key and a single IsLeft flag that defaults to
 * true. It has no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Basic.Views
{
	public class DataTableFixShade : Control
	{
		public static readonly DependencyProperty IsLeftProperty =
			DependencyProperty.Register("IsLeft", typeof(bool), typeof(DataTableFixShade), new PropertyMetadata(true));
		public bool IsLeft
		{
			get => (bool)GetValue(IsLeftProperty);
			set => SetValue(IsLeftProperty, value);
		}

		public DataTableFixShade()
		{
			this.DefaultStyleKey = typeof(DataTableFixShade);
		}
	}
}
