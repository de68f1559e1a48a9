/*
 * A search box with a drop-down list for picking a sub-account, plus a fixed "all" entry. Focusing
 * or clicking the box opens the list and reloads the searchable accounts from
 * SubuserListUC.SubuserList, and typing runs a debounced, case-insensitive FuzzyTextSearch over
 * them. Arrow keys move the selection with wrap-around. Enter, or a click on an item, stores its
 * Id and username and raises Search. The list closes when the window moves or resizes, when focus
 * leaves, or after a pick, and closing clears the typed text.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// SearchPopupUC.xaml 的交互逻辑
    /// </summary>
    public partial class SearchPopupUC : UserControl
    {
        /// <summary>
        /// Shared by every instance and always placed last in the list; picking it reports Id 0.
        /// </summary>
        private static WantSelectVM All = new WantSelectVM { Id = 0, Username = "全部子账号" };
        /// <summary>
        /// 点击搜索
        /// </summary>
        public event EventHandler Search;
        /// <summary>
        /// 获取所选的Id
        /// </summary>
        public long SelectedId { get; set; }
        /// <summary>
        /// 获取所选的用户名
        /// </summary>
        public string SelectedUsername { get; set; }
        /// <summary>
        /// 设置人物模板
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }
        #region 需要自定义设置
        /// <summary>
        /// 用户搜索列表
        /// </summary>
        private ICollection<WantSelectVM> CanSearchList = new List<WantSelectVM>();
        #endregion
        public SearchPopupUC()
        {
            InitializeComponent();
            Loaded += SearchPopupUC_Loaded;
        }

        #region 控件相关
        private void SearchPopupUC_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            //设置模板
            canSelected.ItemTemplate = ItemTemplate;
            //为窗体事件注入方法
            Window.GetWindow(this).LocationChanged -= SearchPopupUC_LocationChanged;
            // Handlers are removed before being added, so a repeated Loaded event does not attach
            // them twice to the window.
            Window.GetWindow(this).SizeChanged -= SearchPopupUC_SizeChanged;
            Window.GetWindow(this).LocationChanged += SearchPopupUC_LocationChanged;
            Window.GetWindow(this).SizeChanged += SearchPopupUC_SizeChanged;
        }
        private void SearchPopupUC_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This handler and the next close the list when the host window resizes or moves.
            if (popSubuser.IsOpen)
                popSubuser.IsOpen = false;
        }
        private void SearchPopupUC_LocationChanged(object sender, EventArgs e)
        {
            if (popSubuser.IsOpen)
                popSubuser.IsOpen = false;
        }
        private async void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Debounced: the search runs only if the text is unchanged 200 ms later, so fast
            // typing triggers one search. Matches come first, best first, followed by All. Index
            // Items.Count - 2 is the last match, e.g. 3 matches plus All gives 4 items and selects
            // index 2.
            var old = txtSearch.Text;
            await Task.Delay(200);
            if (old != txtSearch.Text)
                return;
            if (string.IsNullOrEmpty(old))
            {
                canSelected.ItemsSource = new List<WantSelectVM> { All };
                canSelected.SelectedIndex = -1;
                return;
            }
            var list = await new FuzzyTextSearch()
            {
                SearchType = TextSearchType.EqualsIgnoreCase | TextSearchType.IncludeIgnoreCase,
                MaxResultCount = 8
            }.DoSearch(CanSearchList, old);
            var dataList = list.Select(m => m.Model).ToList();
            dataList.Add(All);
            canSelected.ItemsSource = dataList;
            if (list.Count > 0)
            {
                canSelected.SelectedIndex = canSelected.Items.Count - 2;
                ScrollToPoint(canSelected.SelectedIndex, list.Count);
            }
            else
                canSelected.SelectedIndex = -1;
        }
        /// <summary>
        /// 滚动到指定文本
        /// </summary>
        /// <param name="index"></param>
        /// <param name="count"></param>
        private void ScrollToPoint(int index, int count)
        {
            // Only lists of more than 6 items are scrolled: an index above 5 jumps to the end,
            // below 3 to the top, and 3 to 5 leaves the position.
            if (count > 6)
            {
                // Relies on canSelected's first visual child being a Decorator whose child is the
                // ScrollViewer.
                var sv = (VisualTreeHelper.GetChild(canSelected, 0) as Decorator)?.Child as ScrollViewer;
                if (index > 5)
                    sv.ScrollToEnd();
                else if (index < 3)
                    sv.ScrollToHome();
            }
        }
        private async void txtSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            // The short delay lets focus settle before checking whether it moved to popSubuser; if
            // not, the tip returns and the list closes.
            await Task.Delay(100);
            if (!popSubuser.IsFocused)
            {
                tip.Visibility = Visibility.Visible;
                popSubuser.IsOpen = false;
            }
        }
        private void txtSearch_GotFocus(object sender, RoutedEventArgs e) => ShowList();
        private void txtSearch_MouseDown(object sender, MouseButtonEventArgs e) => ShowList();
        /// <summary>
        /// 显示子账号列表
        /// </summary>
        private async void ShowList()
        {
            // Closes, then reopens after 100 ms, so opening an already open list resets it to show
            // only All.
            if (popSubuser.IsOpen)
                popSubuser.IsOpen = false;
            await Task.Delay(100);
            tip.Visibility = Visibility.Collapsed;
            popSubuser.IsOpen = true;

            canSelected.ItemsSource = new List<WantSelectVM> { All };
            canSelected.SelectedIndex = -1;
            //将子账号列表加入可搜索列表
            if (SubuserListUC.SubuserList != null && SubuserListUC.SubuserList.Count > 0)
            {
                // Refreshed only when SubuserList has entries; otherwise the previous searchable
                // list is kept.
                CanSearchList.Clear();
                foreach (var item in SubuserListUC.SubuserList)
                {
                    CanSearchList.Add(new WantSelectVM
                    {
                        Id = item.Id,
                        Username = item.Name
                    });
                }
            }
        }
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            var count = ((List<GARLEZO.Client.Views.UCs.WantSelectVM>)(canSelected.ItemsSource)).Count;
            // With only All in the list, or nothing, arrow keys do nothing and Enter shows an
            // error message.
            if (count <= 1)
            {
                if (e.Key == Key.Return)
                    MsgBoxEx.ShowMsg(this, "查询错误，该子账号不存在。");
                return;
            }
            if (e.Key == Key.Down)
            {
                e.Handled = true;
                int next = canSelected.SelectedIndex;
                // Down wraps from the last item to the first, e.g. with 4 items index 3 goes to 0;
                // Up below wraps from 0 to the last.
                if (next == count - 1)
                    next = -1;
                next = next + 1;
                canSelected.SelectedIndex = next;
                ScrollToPoint(next, canSelected.Items.Count);
            }
            else if (e.Key == Key.Up)
            {
                e.Handled = true;
                int next = canSelected.SelectedIndex;
                if (next == 0)
                    next = count;
                next = next - 1;
                canSelected.SelectedIndex = next;
                ScrollToPoint(next, canSelected.Items.Count);
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                DoSearch(((List<WantSelectVM>)canSelected.ItemsSource)[canSelected.SelectedIndex]);
            }
        }
        /// <summary>
        /// 检索
        /// </summary>
        /// <param name="vm"></param>
        private void DoSearch(WantSelectVM vm)
        {
            // The selected values are set before Search is raised, so handlers can read them.
            SelectedId = vm.Id;
            SelectedUsername = vm.Username;
            Search?.Invoke(this, EventArgs.Empty);
            tip.Text = vm.Username;
            popSubuser.IsOpen = false;
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each item's DataContext is the WantSelectVM it shows, so a click picks that entry.
            DoSearch(((FrameworkElement)sender).DataContext as WantSelectVM);
        }
        private void popSubuser_Closed(object sender, EventArgs e)
        {
            this.txtSearch.Text = "";
            if (this.txtSearch.IsFocused)
            {
                tx.Focus();
            }
        }

        private void GetFocusBtn_Click(object sender, RoutedEventArgs e)
        {
            txtSearch.Focus();
        }
        #endregion
    }

    public class WantSelectVM : VmBase, ICanSearchModel
    {
        /// <summary>
        /// 序号
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 子账号
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Holds only Username, so searches match on the username alone; a new array is built on
        /// each read.
        /// </summary>
        public ICollection<string> RawTextList => new[] { Username };
    }
}
