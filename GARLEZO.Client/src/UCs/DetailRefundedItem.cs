/*
 * Lays out its own row instead of calling the base layout. The content goes in a label inside a
 * horizontal stack panel, followed by colored badges chosen by the Mian, FreeCoupon and Jian
 * flags. Badges are appended in that fixed order, so with all three set the row reads: content,
 * green 免, gold 免, orange 减.
 */
using GARLEZO.Basic.Converters;
using GARLEZO.Basic.Services.Shell;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    public class DetailRefundedItem : DetailItem
    {
        public bool IsRefunded { get; set; }
        public bool Jian { get; set; }
        public bool Mian { get; set; }
        public bool FreeCoupon { get; set; }

        protected override void LayoutContentToGrid(Grid grid, int column, int row, int columnSpan)
        {
            // Because the base layout is skipped, this method alone places the content, and it
            // copies the item's Visibility and Offset onto the panel itself.
            StackPanel sp = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            Label label = new Label();
            label.Content = Content;
            label.Style = Application.Current.FindResource("ContentLabel") as Style;
            sp.Children.Add(label);
            sp.HorizontalAlignment = HorizontalAlignment.Left;
            sp.VerticalAlignment = VerticalAlignment.Center;
            sp.Visibility = Visibility;
            // A zero Offset leaves the panel's default margin. Otherwise Offset becomes its left
            // margin, e.g. Offset 20 pushes the panel 20 units right.
            if (Offset != 0)
            {
                sp.Margin = new Thickness(Offset, 0, 0, 0);
            }
            grid.Children.Add(sp);
            Grid.SetColumn(sp, column);
            Grid.SetRow(sp, row);
            if (columnSpan != 1)
            {
                Grid.SetColumnSpan(label, columnSpan * 3 - 2);
            }
            // Each badge is a LabelIcon with a normal and a hover border color, given as web hex
            // strings.
            if (Mian)
            {
                sp.Children.Add(new LabelIcon()
                {
                    Content = "免",
                    VerticalAlignment = VerticalAlignment.Center,
                    BorderBrush = WebColor2SolidColorBrush.FromWebColorToBrush("#14be83"),
                    HOverBorderBrush = WebColor2SolidColorBrush.FromWebColorToBrush("#378b79")
                });
            }
            // This badge shows the same 免 text as Mian but in gold, and both brushes use one
            // color, so its border does not change on hover.
            if (FreeCoupon)
            {
                sp.Children.Add(new LabelIcon()
                {
                    Content = "免",
                    VerticalAlignment = VerticalAlignment.Center,
                    BorderBrush = WebColor2SolidColorBrush.FromWebColorToBrush("#B38243"),
                    HOverBorderBrush = WebColor2SolidColorBrush.FromWebColorToBrush("#B38243")
                });
            }
            if (Jian)
            {
                sp.Children.Add(new LabelIcon()
                {
                    Content = "减",
                    VerticalAlignment = VerticalAlignment.Center,
                    BorderBrush = WebColor2SolidColorBrush.FromWebColorToBrush("#ff7744"),
                    HOverBorderBrush = WebColor2SolidColorBrush.FromWebColorToBrush("#e56d41")
                });
            }
        }
    }
}
