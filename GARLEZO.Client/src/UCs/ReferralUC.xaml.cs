/*
 * Shows the current user's referral link and a paged list of the users they referred. On load it
 * builds the link and requests the first page; each page change requests again. The completion
 * handler turns the returned rows into view models and hands both the rows and the filtered total
 * back to the page selector on the UI thread. The copy button reads the link from the text box
 * rather than rebuilding it.
 */
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// ReferralUC.xaml 的交互逻辑
    /// </summary>
    public partial class ReferralUC : UserControl
    {
        public ReferralUC()
        {
            InitializeComponent();

            Loaded += ReferralUC_Loaded;
        }

        private void ReferralUC_Loaded(object sender, RoutedEventArgs e)
        {
            var user = IRenderAppEx.GetApp(Application.Current).CurrentUser;
            string name = WebUtility.UrlEncode(user.Username);
            string url = $"https://referral.example/referrer.html?username={name}";
            // UrlEncode changed the name only if it held characters needing escape, so the raw
            // name is appended after "#"; for example "a b" becomes "?username=a+b#a b".
            if (name != user.Username)
            {
                url += $"#{user.Username}";
            }
            this.myRefUrl.Text = url;

            RefreshRCodeList();
        }

        private void pageSelector_PageSelectionChanged(object sender, EventArgs e)
        {
            RefreshRCodeList();
        }

        private async void RefreshRCodeList()
        {
            // Waiting here makes sure PageSize is known before the offset is computed; with
            // PageIndex 2 and PageSize 20, Start is 40.
            await this.pageSelector.WaitPageSize();

            var item = new GetRefereeListItem();
            // Start is the row offset of the page, and the list is sorted by the "id" column.
            item.SendData = new DatatablesSenderModel
            {
                Start = (int)(this.pageSelector.PageIndex * this.pageSelector.PageSize),
                Length = (int)this.pageSelector.PageSize,
                Columns = new List<ColumnModel>
                {
                    new ColumnModel{ Data="id", Orderable=true },
                },
                Order = OrderModel.BuildDefaultOrderList(),
            };
            // The handler is attached before Start so a fast completion is not missed; each
            // refresh uses a new request item.
            item.Complated += GetRefereeListItem_Complated;
            item.Start();
        }

        private void GetRefereeListItem_Complated(object sender, ApiEventArgs<DataTablesResult<List<RefereeModel>>> e)
        {
            var listvm = new List<RCodeUserVM>();

            foreach (var user in e.ResultData.Data)
            {
                listvm.Add(new RCodeUserVM
                {
                    CreateTime = user.RegisterTime.GetDateTimeText(),
                    Username = user.Username,
                    GetRecharges = user.ReferrerGiftPeriodCharge.GrossToFloatMoneyText(),
                    refereetotaldouble11days = user.refereetotaldouble11days
                });
            }

            // Invoke runs the list and selector updates on the control's UI thread, whatever
            // thread raised the completion.
            this.Dispatcher.Invoke(() =>
            {
                this.rcodeUserList.ItemsSource = listvm;

                // RecordsFiltered is the total row count, which the selector uses to recompute its
                // pages.
                this.pageSelector.Refresh((uint)e.ResultData.RecordsFiltered);
            });
        }

        private void ToCopyRefUrl_Click(object sender, EventArgs e)
        {
            GARLEZO.Basic.Services.Shell.Clipboard.Copy(this.myRefUrl.Text);
        }
    }
}
