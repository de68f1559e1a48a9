using GARLEZO.Basic.Services.Shell;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// Row with a "点击查看详情" link that runs ClickAction.
    /// </summary>
    public class DetailPluginWarnItem : DetailItem
    {
        public Action ClickAction { get; set; }

        protected override void LayoutContentToGrid(Grid grid, int column, int row, int columnSpan)
        {
            base.LayoutContentToGrid(grid, column, row, columnSpan);
            Button vipec = new Button() { Content = "点击查看详情", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Style = Application.Current.FindResource("LinkBtn") as Style };
            vipec.Click += Gross_Click;
            grid.Children.Add(vipec);
            Grid.SetRow(vipec, row);
            Grid.SetColumn(vipec, column);
        }

        private void Gross_Click(object sender, RoutedEventArgs e)
        {
            // There is no null check, so ClickAction must be set before the link is clicked or the
            // click throws.
            ClickAction();
        }
    }
}
