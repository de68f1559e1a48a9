/*
 * Adds a "帧结果" link button to a detail row. The button starts collapsed and is shown by
 * ChangeToVisibility. Clicking it raises ShowFiles. The button is created once and re-attached on
 * every layout pass.
 */
using GARLEZO.Basic.Services.Shell;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    public class DetailDownloadPathItem : DetailItem
    {
        Button show;
        public DetailDownloadPathItem()
        {
            show = new Button() { Content = "帧结果", Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Style = Application.Current.FindResource("LinkBtn") as Style };
        }
        protected override void LayoutContentToGrid(Grid grid, int column, int row, int columnSpan)
        {
            base.LayoutContentToGrid(grid, column, row, columnSpan);
            // Removing the handler before adding it keeps exactly one subscription when layout
            // runs more than once, so ShowFiles fires once per click.
            show.Click -= Show_Click;
            show.Click += Show_Click;
            (show.Parent as Panel)?.Children.Remove(show);
            grid.Children.Add(show);
            Grid.SetColumn(show, column);
            // For columnSpan 1 this spans 1 grid column; for columnSpan 2 it spans 4.
            Grid.SetColumnSpan(show, columnSpan * 3 - 2);
            Grid.SetRow(show, row);
        }

        public void ChangeToVisibility()
        {
            show.Visibility = Visibility.Visible;
        }

        public event EventHandler ShowFiles;
        private void Show_Click(object sender, RoutedEventArgs e)
        {
            ShowFiles?.Invoke(this, EventArgs.Empty);
        }
    }
}
