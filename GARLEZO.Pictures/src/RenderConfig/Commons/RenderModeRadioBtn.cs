/*
 * RadioButton with an extra TailContent property of any object, defaulting to null, that a style
 * or template can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.RenderConfig.Commons
{
	public class RenderModeRadioBtn : RadioButton
	{
		public static readonly DependencyProperty TailContentProperty =
			 DependencyProperty.Register("TailContent", typeof(object), typeof(RenderModeRadioBtn), new PropertyMetadata(null));

		public object TailContent
		{
			get { return GetValue(TailContentProperty); }
			set { SetValue(TailContentProperty, value); }
		}
	}
}
