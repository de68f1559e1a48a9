/*
 * Provides a lookless paging control with Total, SelectedIndex and IsLastPage as dependency
 * properties, plus Next and Prev commands that a template can bind to. Each command moves
 * SelectedIndex by one, recomputes IsLastPage and then raises GotoNext or GotoPrev so the host can
 * load the new page. SelectedIndex is not clamped here, so keeping it in range is left to whatever
 * binds the commands.
 */
using GARLEZO.Basic.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Client.Views.UCs
{
    public class SimplePageSelectorUC : Control
    {
        public static readonly DependencyProperty TotalProperty =
            DependencyProperty.Register("Total", typeof(int), typeof(SimplePageSelectorUC), new PropertyMetadata(1));

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(SimplePageSelectorUC), new PropertyMetadata(0));

        public static readonly DependencyProperty IsLastPageProperty =
            DependencyProperty.Register("IsLastPage", typeof(Boolean), typeof(SimplePageSelectorUC), new PropertyMetadata(false));

        public static readonly DependencyProperty NextCommandProperty
            = DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(SimplePageSelectorUC), new PropertyMetadata(null));

        public static readonly DependencyProperty PrevCommandProperty
           = DependencyProperty.Register("PrevCommand", typeof(ICommand), typeof(SimplePageSelectorUC), new PropertyMetadata(null));

        public event EventHandler GotoNext;
        public event EventHandler GotoPrev;
        public int Total
        {
            get { return (int)GetValue(TotalProperty); }
            set { SetValue(TotalProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public Boolean IsLastPage
        {
            get { return (Boolean)GetValue(IsLastPageProperty); }
            set { SetValue(IsLastPageProperty, value); }
        }

        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        public ICommand PrevCommand
        {
            get { return (ICommand)GetValue(PrevCommandProperty); }
            set { SetValue(PrevCommandProperty, value); }
        }



        public SimplePageSelectorUC()
        {
            // Each instance gets its own commands, bound to its own ToNext and ToPrev.
            NextCommand = new SimpleCommand(ToNext);
            PrevCommand = new SimpleCommand(ToPrev);
            this.Loaded += SimplePageSelectorUC_Loaded;
        }

        private void SimplePageSelectorUC_Loaded(object sender, RoutedEventArgs e)
        {
            // IsLastPage is true only when SelectedIndex equals Total, so Total acts as the index
            // of the final page. For example, with Total 3 the last page is SelectedIndex 3, and
            // the defaults 0 and 1 give false.
            IsLastPage = this.SelectedIndex == this.Total;
        }

        private void ToPrev()
        {
            // The index changes before the event fires, so GotoPrev handlers already read the new
            // SelectedIndex.
            SelectedIndex--;
            IsLastPage = this.SelectedIndex == this.Total;

            if (GotoPrev != null)
                GotoPrev(this, new EventArgs());
        }

        private void ToNext()
        {
            SelectedIndex++;
            // Same rule as on load; for example, going from 2 to 3 with Total 3 sets IsLastPage to
            // true.
            IsLastPage = this.SelectedIndex == this.Total;

            if (GotoNext != null)
                GotoNext(this, new EventArgs());
        }
    }
}
