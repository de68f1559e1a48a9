/*
 * Shows a paged list of stored notifications, with delete per row, batch delete and a three-state
 * select-all box. On load it registers the list columns and fills the list. Each refresh waits for
 * the page selector's page size, reads one page from LocalStorage and wraps each record in a
 * NotifyVM. It then rebinds the list, clears the select-all box and hands the count to the page
 * selector. The static NotifyWndCurrent points at the open window from construction until Closed,
 * so other code can call NewNotifyArrive on it, and every delete or page change ends in a refresh.
 */
using GARLEZO.Basic;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Renders.Services.ListViewHandlers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// NotifiesWnd.xaml 的交互逻辑
    /// </summary>
    public partial class NotifiesWnd : Window
    {
        /// <summary>
        /// Each refresh replaces this list rather than clearing it, so the checkbox handlers and
        /// batch delete always work on the page that is currently bound.
        /// </summary>
        private List<NotifyVM> ListVM = new List<NotifyVM>();

        /// <summary>
        /// 当前通知界面窗口，当接收到新通知刷新通知列表
        /// </summary>
        public static NotifiesWnd NotifyWndCurrent { get; private set; }

        public NotifiesWnd()
        {
            InitializeComponent();
            Loaded += NotifiesWnd_Loaded;
            this.Closed += NotifiesWnd_Closed;
            // The static reference is set in the constructor, not on Loaded, so it exists before
            // the window is shown; Closed resets it to null.
            NotifyWndCurrent = this;
        }

        private void NotifiesWnd_Closed(object sender, EventArgs e)
        {
            NotifyWndCurrent = null;
        }

        private void NotifiesWnd_Loaded(object sender, RoutedEventArgs e)
        {
            //检查列表对的列头处理
            ListViewColumnDef.RegisterListViewColumns(notifyListView);
            RefreshNotifyList();
        }

        /// <summary>
        /// 收到新的消息
        /// </summary>
        int newNotifyCount = 0;
        /// <summary>
        /// Overlapping arrivals are counted, so the normal title comes back only after the last
        /// arrival's two-second delay. Example: arrivals at 0 s and 1 s raise the count to 2; at 2
        /// s it drops to 1 and the title stays; at 3 s it reaches 0 and the title is restored. Only
        /// the first page is reloaded, so a user on a later page keeps their view.
        /// </summary>
        public async void NewNotifyArrive()
        {
            newNotifyCount++;
            Title = LanguageS.GetConstText("NotifyList.NewNotifyArriveTitle");
            if(psPageSelector.PageIndex==0)
                RefreshNotifyList();
            await Task.Delay(2000);
            newNotifyCount--;
            if (newNotifyCount == 0)
                Title = LanguageS.GetConstText("NotifyList.Title");
        }

        /// <summary>
        /// This is async void, so callers do not wait for it; several refreshes can overlap, and
        /// whichever finishes last sets the bound list.
        /// </summary>
        private async void RefreshNotifyList()
        {
            //等待页码选择器的页大小确定
            await psPageSelector.WaitPageSize();
            //获取当前页
            int count = 0;
            // The count comes back through the ref parameter and is later passed to
            // psPageSelector.Refresh to re-initialise the pager.
            var dbList= LocalStorage.GetNotifyesFromPage(psPageSelector.PageIndex,psPageSelector.PageSize,ref count);
            //保存数据库对象
            ListVM = new List<NotifyVM>();
            foreach (var item in dbList)
            {
                // The record Id is narrowed to int here; the delete paths widen it back to long
                // for LocalStorage.DelNotify.
                ListVM.Add(new NotifyVM {
                    Content = item.Content,Id=(int)item.Id,
                    CreateTime=item.AddTime.GetDateTime(),
                    Type=item.Type
                });
            }
            notifyListView.ItemsSource = ListVM;
            //列表加载完成后默认全不选
            chkAll.IsChecked = false;  
            //页码选择器加载数据/重新初始化
            psPageSelector.Refresh((uint)count);
        }

        /// <summary>
        /// A null (indeterminate) IsChecked is read as false by GetValueOrDefault, so that state
        /// unselects every row and disables batch delete.
        /// </summary>
        private void ChkAll_Click(object sender, RoutedEventArgs e)
        {
            var isChk = (sender as CheckBox).IsChecked.GetValueOrDefault();
            foreach (var item in ListVM)
            {
                item.IsSelected = isChk;
            }
            //根据列表全选状态控制批量信息的删除按钮
            if(isChk)
                btnBDel.IsEnabled = true;
            else
                btnBDel.IsEnabled = false;
        }       

        /// <summary>
        /// Rebuilds the select-all state from the rows after any row checkbox click. The loop stops
        /// once it has seen both a selected and an unselected row, because the result is then known
        /// to be partial. Example: rows [on, off, on] stop after the second row, which gives null
        /// plus an enabled delete button. With an empty list both counters stay zero, so the box is
        /// unchecked and delete is disabled.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (ListVM == null) return;
            var selected=0;
            var noselected=0;
            foreach (var item in ListVM)
            {
                if (item.IsSelected)selected++;
                else noselected++;
                //同时性处理
                if (selected>0&&noselected>0)
                    break;
            }
            if(selected>0&&noselected>0)
            {
                //部分选中的状态
                chkAll.IsChecked = null;
                btnBDel.IsEnabled = true;
            }
            else if(selected>0)
            {
                //全选的状态
                chkAll.IsChecked = true;
                btnBDel.IsEnabled = true;
            }
            else
            {
                //全不选的状态
                chkAll.IsChecked = false;
                btnBDel.IsEnabled = false;
            }
        }

        private void DeleteNotify_Click(object sender, RoutedEventArgs e)
        {
            var btn=sender as Button;
            // The button's DataContext is the row's NotifyVM, so its Id picks the single record to
            // delete.
            var notifyModel = btn.DataContext as NotifyVM;
            //删除通知
            LocalStorage.DelNotify(new List<long> { notifyModel.Id });
            //重新加载纪录
            RefreshNotifyList();
        }

        /// <summary>
        /// 批量删除通知信息处理
        /// </summary>
        private void MDeleteNotify_Click(object sender, RoutedEventArgs e)
        {
            // Only selected rows on the page currently loaded are collected.
            List<long> delIds = new List<long>();
            foreach (var item in ListVM)
            {
                if (item.IsSelected)
                    delIds.Add(item.Id);
            }
            //检查是否有选择了需要删除的内容
            if(delIds.Count == 0)
            {
                MsgBoxEx.ShowMsg(this,LanguageS.GetConstText("NotifyList.UnselectedNotify"));
                return;
            }
            // The delete and refresh run only inside the OK handler, which captures delIds; Cancel
            // has no action, so nothing changes.
            MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("NotifyList.DelNotifyTip"), "", new List<MsgHandler>
            {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"),()=>
                {
                    //删除通知
                    LocalStorage.DelNotify(delIds);
                    //重新加载纪录
                    RefreshNotifyList();
                }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"))
            });            
        }

        /// <summary>
        /// 页码选择变更的处理
        /// </summary>
        private void psPageSelector_PageSelectionChanged(object sender, EventArgs e)
        {
            RefreshNotifyList();
        }
    }

    /// <summary>
    /// 将Type转换为显示的内容
    /// </summary>
    public class NotifyType2ShowTextConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The value is unboxed straight to int, so the bound Type must be a boxed int. Values 0 to
        /// 2 map to the keys NotifyList.Type0 to Type2, and anything else maps to
        /// NotifyList.TypeOther. Example: 1 gives NotifyList.Type1, and 5 or -1 gives TypeOther.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var type = (int)value;
            if (type is < 0 or > 2)
            {
                return LanguageS.GetConstText($"NotifyList.TypeOther");
            }
            return LanguageS.GetConstText($"NotifyList.Type{value}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way; any binding that writes back throws.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 通知列表展示的VM
    /// </summary>
    public class NotifyVM : CanSelectedVM
    {
        /// <summary>
        /// IsSelected comes from CanSelectedVM and drives both the row checkboxes and the batch
        /// delete.
        /// </summary>
        public int Id { get; set; }
        public int Type { get; set; }
        public string Content { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
