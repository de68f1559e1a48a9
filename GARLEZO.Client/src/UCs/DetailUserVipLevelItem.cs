/*
 * Adds a right-aligned "计费规则" link button to the row that opens the page at Url through
 * WebSiteStart, using the same caption as its title.
 */
using GARLEZO.Basic.Services.Shell;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    public class DetailUserVipLevelItem : DetailItem
    {
        public string Url { get; set; }
        protected override void LayoutContentToGrid(Grid grid, int column, int row, int columnSpan)
        {
            base.LayoutContentToGrid(grid, column, row, columnSpan);
            Button vipec = new Button() { Content = "计费规则", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Style = Application.Current.FindResource("LinkBtn") as Style };
            vipec.Click += Gross_Click;
            grid.Children.Add(vipec);
            Grid.SetRow(vipec, row);
            Grid.SetColumn(vipec, column);
        }

        private void Gross_Click(object sender, RoutedEventArgs e)
        {
            // Url is read when the button is clicked, not during layout, so it can be set or
            // changed after the row is built.
            WebSiteStart.Start(Url, "计费规则", true, false);
        }
    }
}
