/*
 * A content control with two string dependency properties, Title and SubTitle, both empty by
 * default, for a template to show around its content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace GARLEZO.Client.Views.UCs
{
    [ContentProperty("Content")]
    public class GroupBox2 : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(GroupBox2), new PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty SubTitleProperty =DependencyProperty.Register(
            "SubTitle", typeof(string), typeof(GroupBox2), new PropertyMetadata(""));

        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        public GroupBox2()
        {
            // Keying the default style to GroupBox2 makes WPF look up this type's own theme style
            // and template, not ContentControl's.
            DefaultStyleKey =typeof(GroupBox2);
        }
    }

}
