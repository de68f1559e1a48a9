/*
 * Builds on the base detail row in two ways. The caller's input gestures are attached to the
 * element the base layout added last. A copy button is also added that puts the content, prefixed
 * with "任务号：", on the clipboard.
 */
using GARLEZO.Basic.Services.Shell;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Client.Views.UCs
{
    public class DetailTaskShowIdItem : DetailItem
    {
        public string OwnerName { get; set; }
        /// <summary>
        /// Gestures on the task number (as a double click that shows the internal id); they are
        /// given to the number's label.
        /// </summary>
        public InputBindingCollection InputBindings { get; } = new InputBindingCollection();
        protected override void LayoutContentToGrid(Grid grid, int column, int row, int columnSpan)
        {
            base.LayoutContentToGrid(grid, column, row, columnSpan);
            // The last child at this point is whatever the base layout added last; the copy button
            // is added only afterwards, so it never receives these gestures.
            grid.Children[grid.Children.Count - 1].InputBindings.AddRange(InputBindings);
            Button copyBtn = new Button() { Content = "复制编号", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Style = Application.Current.FindResource("BtnDefault2") as Style };
            copyBtn.Click += Copy_Click;
            grid.Children.Add(copyBtn);
            Grid.SetColumn(copyBtn, column);
            Grid.SetRow(copyBtn, row);
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Content is joined as text, so a null Content copies just the prefix.
            GARLEZO.Basic.Services.Shell.Clipboard.Copy("任务号：" + Content);
        }
    }
}
