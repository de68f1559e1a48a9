/*
 * Shows the user's mails one page at a time, with one MailItemVM per row. On load it hooks the
 * pager and the mail-closed notification, then requests the current page. The request's completion
 * builds the rows and, on the UI thread, replaces the list and passes the total count to the
 * pager. Single and batch deletes raise MailDeleteStatusNormal with the number of pending (status
 * 0) mails removed, then send a DelMailItem request and reload the page when it completes. The
 * checkbox handlers keep the header "all" box in step with row selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Services.WebSockets;
using GARLEZO.Renders.WebItems.Mails;
using GARLEZO.Renders.WebItems;

namespace GARLEZO.Client.Views.Mails
{
    /// <summary>
    /// 我的邮件列表
    /// </summary>
    public partial class MailListUC : UserControl
    {
        /// <summary>
        /// 删除状态为待处理的邮件
        /// </summary>
        public static event EventHandler<int> MailDeleteStatusNormal;

        /// <summary>
        /// 构造我的邮件列表
        /// </summary>
        public MailListUC()
        {
            InitializeComponent();
            Loaded += MailListUC_Loaded;
        }

        /// <summary>
        /// 窗体加载完成事件
        /// </summary>
        private void MailListUC_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The pager handler is attached before the first fetch, so every later page change
            // reloads the list.
            ps.PageSelectionChanged += Ps_PageSelectionChanged;
            RefreshMailList();
            NotifyController.MailClosed += NotifyController_MailClosed;
        }

        /// <summary>
        /// 邮件关闭事件
        /// </summary>
        private void NotifyController_MailClosed(object sender, long e)
        {
            // Marks the matching row closed in place (status 1, the same text the list builds), so
            // it updates without a refetch. Ids that are not on the current page are ignored.
            foreach (MailItemVM mailitem in lstView.ItemsSource)
            {
                if (mailitem.Id == e)
                {
                    mailitem.StatusValue = 1;
                    mailitem.Status = "[会话关闭]";
                    break;
                }
            }
        }

        /// <summary>
        /// 页面选择更改
        /// </summary>
        private void Ps_PageSelectionChanged(object sender, EventArgs e)
        {
            RefreshMailList();
        }

        /// <summary>
        /// 刷新邮件列表
        /// </summary>
        private async void RefreshMailList()
        {
            // Waits until the pager has a page size before building the request. The page index
            // and size are sent as strings.
            await ps.WaitPageSize();
            GetMailListItem getMail = new GetMailListItem()
            {
                Page = ps.PageIndex.ToString(),
                Count = ps.PageSize.ToString()
            };
            // GetMailListItem_Complated replaces the rows when the request finishes.
            getMail.Complated += GetMailListItem_Complated;
            getMail.Start();
        }

        /// <summary>
        /// 回调
        /// </summary>
        private void GetMailListItem_Complated(object sender, ApiEventArgs<ApiResultBasic<MailItemPageModel<MailItemModel>>> e)
        {
            List<MailItemVM> rows = new List<MailItemVM>();
            foreach (var item in e.ResultData.Data.List)
            {
                // Status 1 shows as closed and any other value as awaiting reply. For example,
                // Status 0 gives "[等待回复]".
                string statusText = "等待回复";
                if (item.Status == 1)
                {
                    statusText = "会话关闭";
                }
                rows.Add(new MailItemVM()
                {
                    Id = item.Id,
                    Time = item.CreateTime,
                    Status = "[" + statusText + "]",
                    Title = item.Title,
                    StatusValue = item.Status,

                });
            }
            // The list and pager are UI objects, so they are set through Dispatcher.Invoke. The
            // total count is cast to uint for the pager.
            Dispatcher.Invoke(new Action(() =>
            {
                lstView.ItemsSource = rows;
                ps.Refresh((uint)e.ResultData.Data.TotalCount);
            }));
        }

        /// <summary>
        /// 打开邮件内容
        /// </summary>
        private void lstView_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if(sender is MailItemVM v)
            {
                // Only mails still awaiting reply (status 0) open a message window. Closed mails
                // do nothing on double-click.
                if (v.StatusValue == 0)
                {
                    MailMsgWnd.SelectedWnd(v.Id, v.Title, v.StatusValue, false);
                }
            }
        }

        /// <summary>
        /// 重新刷新
        /// </summary>
        private void btnRefreshList_Click(object sender, EventArgs e)
        {
            RefreshMailList();
        }

        /// <summary>
        /// 删除当前记录
        /// </summary>
        private void btnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The row comes from the clicked button's DataContext. For a pending mail the event
            // fires with 1 before the request is sent, whatever the outcome of the deletion.
            MailItemVM v = (MailItemVM)((Button)sender).DataContext;
            if (v.StatusValue == 0)
            {
                MailDeleteStatusNormal?.Invoke(this, 1);
            }
            DelMailItem delItem = new DelMailItem();
            delItem.SendData = new DelMailModel()
            {
                MailId = new List<long> { v.Id }
            };
            delItem.Complated += DelMailItem_Complated;
            delItem.Start();
        }

        /// <summary>
        /// 删除完成事件
        /// </summary>
        private void DelMailItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // Reloads the current page on the UI thread after a delete completes. The result
            // itself is not inspected.
            Dispatcher.Invoke(new Action(() =>
            {
                RefreshMailList();
            }));
        }

        /// <summary>
        /// 全选按钮
        /// </summary>
        private void all_Click(object sender, EventArgs e)
        {
            bool? isCheck = all.IsChecked;
            // An indeterminate (null) header state counts as unchecked, so clicking in that state
            // clears every row.
            bool isSelected = isCheck.GetValueOrDefault();

            foreach (var v in lstView.ItemsSource)
            {
                ((MailItemVM)v).IsSelected = isSelected;
            }
        }

        /// <summary>
        /// Checkbox点击事件
        /// </summary>
        private void Check_Click(object sender, EventArgs e)
        {
            bool? checkState = false;
            int selectedCount = 0;
            int unselectedCount = 0;
            int count = (lstView.ItemsSource as System.Collections.IList).Count;
            foreach (var item in lstView.ItemsSource)
            {
                if (((MailItemVM)item).IsSelected)
                {
                    selectedCount++;
                }
                else
                {
                    unselectedCount++;
                }
            }
            // The header becomes checked when all rows are selected, unchecked when none are, and
            // indeterminate otherwise. For example, 2 of 5 selected gives null. With an empty list
            // both counts equal 0, so the header ends checked.
            if (selectedCount == count)
            {
                checkState = true;
            }
            else if (unselectedCount == count)
            {
                checkState = false;
            }
            else
            {
                checkState = null;
            }
            all.IsChecked = checkState;
        }

        /// <summary>
        /// 删除按钮
        /// </summary>
        private void btnBDel_Click(object sender, EventArgs e)
        {
            var mails = lstView.ItemsSource as List<MailItemVM>;
            // The id query is lazy and only runs at ToList when the request is built. The pending
            // count covers selected rows with status 0. For example, 3 selected rows with one
            // pending raise the event with 1.
            var selectedIds = mails.Where(m => m.IsSelected).Select(m => m.Id);
            //获取待处理
            var pendingCount = mails.Where(m => m.IsSelected && m.StatusValue == 0).Count();
            //触发事件
            MailDeleteStatusNormal(this, pendingCount);
            DelMailItem delItem = new DelMailItem();
            delItem.SendData = new DelMailModel()
            {
                MailId = selectedIds.ToList()
            };
            delItem.Complated += DelMailItem_Complated;
            delItem.Start();
        }
    }
}
