/*
 * Drives a pager control that shows up to three numbered page buttons, previous and next buttons,
 * a page-size box and a go-to-page box. Loaded decides the page size, restores a saved page-size
 * choice from the shared UI property map and wires the page buttons. Owners set Total through
 * Refresh and listen to PageSelectionChanged to learn the new zero-based PageIndex. Every user
 * action (button, combo box, Enter in the go-to box, previous, next) updates PageIndex and raises
 * the event. The isRefreshing flag lets code move the selection without that being treated as a
 * user action.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Renders.Services.Extends;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// PageSelector.xaml 的交互逻辑
    /// </summary>
    public partial class PageSelector : UserControl
    {
        /// <summary>
        /// Filled once in Loaded. Refresh waits until it is non-null, so Refresh can be called
        /// before the control has loaded.
        /// </summary>
        List<RadioButton> radioButtons;
        public PageSelector()
        {
            InitializeComponent();
            Loaded += PageSelector_Loaded;
        }

        /// <summary>
        /// Stays 0 until Loaded runs. WaitPageSize lets callers wait for a real value.
        /// </summary>
        public uint PageSize { get; protected set; }

        /// <summary>
        /// 在屏幕使用的属性表中 用于存储页面大小的属性名称
        /// </summary>
        public string UiProperty { get; set; }

        /// <summary>
        /// If this list is empty, Loaded hides the size box and uses 20. Otherwise the first entry
        /// is the default.
        /// </summary>
        public List<uint> PageSizeList { get; set; } = new List<uint>();

        public uint PageIndex { get; set; }

        public uint Total { get; set; }

        /// <summary>
        /// Rounds up. For example, Total 45 with PageSize 20 gives rest 5, so 2 + 1 = 3 pages.
        /// </summary>
        public uint PageCount
        {
            get
            {
                var rest = Total % PageSize;
                return (uint)(Total / PageSize + (rest != 0 ? 1 : 0));
            }
        }

        public event EventHandler PageSelectionChanged;

        /// <summary>
        /// Jumps to page 0 and redraws with the current Total, then notifies listeners so they can
        /// load that page.
        /// </summary>
        public void ResetFirstPage()
        {
            PageIndex = 0;
            Refresh(this.Total);
            PageSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the same round-up as PageCount, but on the given total. For example, total 41 with
        /// size 20 gives 3 pages, so PageIndex becomes 2.
        /// </summary>
        public void ResetLastPage(uint total)
        {
            int rest = 1;
            if (total % this.PageSize == 0)
            {
                rest = 0;
            }
            var pageCount = (total / this.PageSize + rest);

            PageIndex = (uint)pageCount - 1;
            Refresh(total);
            PageSelectionChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Polls on a pool thread every 10 ms until Loaded sets PageSize, so the UI thread is not
        /// blocked while waiting.
        /// </summary>
        public async Task WaitPageSize()
        {
            if (PageSize != 0) return;
            await Task.Run(new Action(() =>
            {
                while (PageSize == 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }));
        }

        private void PageSelector_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsInDesignMode()) return;
            // With no size choices, the size box and its label are hidden and the page size is
            // fixed at 20.
            if (PageSizeList.Count == 0)
            {
                comPageSize.Visibility = Visibility.Collapsed;
                txtShow.Visibility = Visibility.Collapsed;
                PageSize = 20;
            }
            else
            {
                comPageSize.Visibility = Visibility.Visible;
                comPageSize.ItemsSource = PageSizeList;
                comPageSize.ItemStringFormat = LanguageS.GetConstText("PageSelector.PageSizeFormat");
                this.PageSize = PageSizeList.First();
                // isRefreshing makes comPageSize_SelectionChanged return early. Without it, this
                // default selection would reset PageIndex, raise the event and overwrite the saved
                // choice.
                isRefreshing = true;
                comPageSize.SelectedIndex = 0;
                isRefreshing = false;
            }

            int sindex;
            // A saved combo index stored under UiProperty overrides the default. The size is then
            // read from PageSizeList at that index.
            if (IRenderAppEx.UIConfigs.PropertyMap != null &&
                IRenderAppEx.UIConfigs.PropertyMap.ContainsKey(UiProperty) &&
                int.TryParse(IRenderAppEx.UIConfigs.PropertyMap[UiProperty], out sindex))
            {
                isRefreshing = true;
                comPageSize.SelectedIndex = sindex;
                isRefreshing = false;
                PageSize = PageSizeList[sindex];
            }

            // Loaded can run more than once. This guard keeps the Checked handlers from being
            // attached again.
            if (radioButtons == null)
            {
                radioButtons = new List<RadioButton> { btnPage0, btnPage1, btnPage2 };
                foreach (var r in radioButtons)
                {
                    r.Checked += Item_Checked;
                }
            }
        }

        /// <summary>
        /// A total of 0 hides the whole pager. The method then waits in 100 ms steps for Loaded to
        /// build the button list before filling the buttons.
        /// </summary>
        public async void Refresh(uint total)
        {
            if (total == 0)
            {
                Visibility = Visibility.Collapsed;
                return;
            }
            Visibility = Visibility.Visible;
            while (radioButtons == null)
            {
                await Task.Delay(100);
            }
            Total = total;
            txtTotal.Text = total.ToString();

            var len = (uint)radioButtons.Count;
            // With more pages than buttons, the three buttons show a window around PageIndex. With
            // 10 pages: index 1 gives start 0 (pages 1–3), index 5 gives start 4 (pages 5–7,
            // current in the middle), and index 9 gives start 7 (pages 8–10).
            if (PageCount > len)
            {
                uint start = 0;
                if (PageIndex >= len / 2.0)
                {
                    if (PageCount - PageIndex < len / 2.0)
                    {
                        start = PageCount - len;
                    }
                    else
                    {
                        start = PageIndex - (uint)(len / 2);
                    }
                }
                for (int i = 0; i < len; i++)
                {
                    // Tag holds the zero-based page index that Item_Checked reads back. Content
                    // shows the one-based number.
                    radioButtons[i].Tag = (uint)(start + i);
                    radioButtons[i].Content = start + i + 1;
                    radioButtons[i].Visibility = Visibility.Visible;
                    if (start + i == PageIndex)
                    {
                        // Checking the current page's button from code must not count as a user
                        // choice, so isRefreshing suppresses Item_Checked.
                        isRefreshing = true;
                        radioButtons[i].IsChecked = true;
                        isRefreshing = false;
                    }
                    else
                    {
                        radioButtons[i].IsChecked = false;
                    }
                }
            }
            else
            {
                // With pages that fit, button i shows page i + 1, and buttons beyond PageCount are
                // collapsed.
                for (int i = 0; i < len; i++)
                {
                    if (i >= PageCount)
                    {
                        radioButtons[i].Visibility = Visibility.Collapsed;
                        continue;
                    }
                    radioButtons[i].Visibility = Visibility.Visible;
                    radioButtons[i].Tag = (uint)i;
                    radioButtons[i].Content = (i + 1);
                    if (i == PageIndex)
                    {
                        isRefreshing = true;
                        radioButtons[i].IsChecked = true;
                        isRefreshing = false;
                    }
                }
            }
            // The go-to box shows the current one-based page as its placeholder.
            gotoPage.PlaceHolder = (PageIndex + 1).ToString();
        }
        /// <summary>
        /// Set around selection changes made in code, so the Checked and SelectionChanged handlers
        /// ignore them.
        /// </summary>
        bool isRefreshing;
        /// <summary>
        /// Sets PageIndex from the button's Tag and notifies listeners. The buttons are only
        /// redrawn when someone calls Refresh.
        /// </summary>
        private void Item_Checked(object sender, RoutedEventArgs e)
        {
            if (isRefreshing) return;
            PageIndex = (uint)(sender as RadioButton).Tag;
            PageSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A new page size sends the view back to the first page. It saves the combo index, not the
        /// size, under UiProperty, and Loaded reads that index back.
        /// </summary>
        private void comPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isRefreshing) return;
            PageSize = (uint)comPageSize.SelectedItem;
            PageIndex = 0;
            PageSelectionChanged?.Invoke(this, EventArgs.Empty);
            if (IRenderAppEx.UIConfigs.PropertyMap == null)
                IRenderAppEx.UIConfigs.PropertyMap = new Dictionary<string, string>();
            IRenderAppEx.UIConfigs.PropertyMap[UiProperty] = comPageSize.SelectedIndex.ToString();
        }

        /// <summary>
        /// Input is one-based. Typing 3 and pressing Enter sets PageIndex 2. Text that is not a
        /// number, or is out of range, is left in the box and the key is not marked handled.
        /// </summary>
        private void gotoPage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                int index = 0;
                if (int.TryParse(gotoPage.Text, out index) && index > 0 && index <= PageCount)
                {
                    PageIndex = (uint)(index - 1);
                    PageSelectionChanged?.Invoke(this, EventArgs.Empty);
                    gotoPage.Text = "";
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Does nothing on the last page, and does not redraw the buttons itself.
        /// </summary>
        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (PageIndex != PageCount - 1)
            {
                ++PageIndex;
                PageSelectionChanged?.Invoke(this, EventArgs.Empty);
                gotoPage.Text = "";
            }
        }

        /// <summary>
        /// Does nothing on the first page.
        /// </summary>
        private void PrevBtn_Click(object sender, RoutedEventArgs e)
        {
            if (PageIndex != 0)
            {
                --PageIndex;
                PageSelectionChanged?.Invoke(this, EventArgs.Empty);
                gotoPage.Text = "";
            }
        }
    }
}
