/*
 * A RadioButton used as a tab header that carries an optional bindable point count, null by
 * default, and a plain AType number.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Achievements
{
    public class TabTitleRadioBtn : RadioButton
    {
        public static readonly DependencyProperty PointProperty = DependencyProperty.Register(
          "Point", typeof(int?), typeof(TabTitleRadioBtn), new PropertyMetadata(default(int?)));

        /// <summary>
        /// 点数
        /// </summary>
        public int? Point
        {
            get { return (int?)GetValue(PointProperty); }
            set { SetValue(PointProperty, value); }
        }

        /// <summary>
        /// This is a plain property rather than a dependency property, so it cannot be a binding
        /// target.
        /// </summary>
        public int AType { get; set; }

    }
}
