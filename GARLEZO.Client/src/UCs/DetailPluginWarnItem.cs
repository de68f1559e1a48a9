/*
 * Adds a right-aligned link button to the item's row that runs ClickAction when clicked.
 */
using GARLEZO.Basic.Services.Shell;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    public class DetailPluginWarnItem : DetailItem
    {
        public Action ClickAction { get; set; }

        protected override void LayoutContentToGrid(Grid grid, int column, int row, int columnSpan)
        {
            base.LayoutContentToGrid(grid, column, row, columnSpan);
            Button detailBtn = new Button() { Content = "点击查看详情", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Style = Application.Current.FindResource("LinkBtn") as Style };
            detailBtn.Click += Detail_Click;
            grid.Children.Add(detailBtn);
            Grid.SetRow(detailBtn, row);
            // Only row and column are set, so the button sits in the first column of the item's
            // span.
            Grid.SetColumn(detailBtn, column);
        }

        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            // ClickAction is called without a null check, so it must be set before the button can
            // be clicked.
            ClickAction();
        }
    }
}
