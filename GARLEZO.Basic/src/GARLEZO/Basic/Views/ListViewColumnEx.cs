/*
 * Declares the attached bool CanHideShow, true unless set, with the usual static getter and setter
 * so XAML can mark any element. Nothing here reads the value.
 */
using System.Windows;

namespace GARLEZO.Basic.Views
{
	/// <summary>
	/// ListView列扩展控制
	/// </summary>
	public class ListViewColumnEx
	{
		public static readonly DependencyProperty CanHideShowProperty =
			DependencyProperty.RegisterAttached("CanHideShow", typeof(bool), typeof(ListViewColumnEx), new PropertyMetadata(true));
		public static bool GetCanHideShow(DependencyObject obj)
		{
			return (bool)obj.GetValue(CanHideShowProperty);
		}
		public static void SetCanHideShow(DependencyObject obj, bool value)
		{
			obj.SetValue(CanHideShowProperty, value);
		}
	}
}
