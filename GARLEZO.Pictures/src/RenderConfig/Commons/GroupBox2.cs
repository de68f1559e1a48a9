/*
 * Content control with Title and SubTitle string properties, both defaulting to empty, that draws
 * itself from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.RenderConfig.Commons
{
	[System.Windows.Markup.ContentProperty("Content")]
	public class GroupBox2 : ContentControl
	{
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register("Title", typeof(string), typeof(GroupBox2), new PropertyMetadata(""));
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}


		public static readonly DependencyProperty SubTitleProperty =
			DependencyProperty.Register("SubTitle", typeof(string), typeof(GroupBox2), new PropertyMetadata(""));
		public string SubTitle
		{
			get { return (string)GetValue(SubTitleProperty); }
			set { SetValue(SubTitleProperty, value); }
		}

		public GroupBox2()
		{
			// Makes WPF look up the theme style for GroupBox2 instead of the one for
			// ContentControl.
			this.DefaultStyleKey = typeof(GroupBox2);
		}

	}
}
