/*
 * Shows a paged history of redeem codes: loading the window hooks and resets the pager, each page
 * selection requests that page, and the completion builds numbered rows and updates the list and
 * total.
 */
using System;
using System.Collections.Generic;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.WebItems;
using GARLEZO.Renders.WebItems.Profiles;

namespace GARLEZO.Client.Views.Wnds
{
    public partial class RedeemCodeHisWnd
    {
        public RedeemCodeHisWnd()
        {
            InitializeComponent();
            Loaded += RedeemCodeHisWnd_Loaded;
        }

        private void RedeemCodeHisWnd_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Subscribing before the reset lets any page change raised by ResetFirstPage reach the
            // handler.
            this.ps.PageSelectionChanged += Ps_PageSelectionChanged;
            this.ps.Total = 0;
            this.ps.ResetFirstPage();
        }

        private async void Ps_PageSelectionChanged(object sender, EventArgs e)
        {
            await ps.WaitPageSize();
            // The pager index is zero-based but the requested page is one-based, so index 0 asks
            // for page "1".
            var item = new GetRedeemCodeHisItem { Page = (ps.PageIndex + 1).ToString(), Count = ps.PageSize.ToString() };
            item.Complated += GetRedeemCodeHisItem_Complated;
            item.Start();
        }

        private void GetRedeemCodeHisItem_Complated(object sender, ApiEventArgs<ApiResultBasic<RedeemCodeHisModel>> e)
        {
            var vmList = new List<RedeemCodeVM>();
            // Numbering restarts at 1 on each page.
            var index = 1;
            // A null list gives no rows, though the pager total still updates.
            foreach (var rcItem in e.ResultData.Data.List ?? new List<RedeemCodeItem>())
            {
                var vm = new RedeemCodeVM {
                    RCode = rcItem.Code,
                    ActiveTime = rcItem.ActiveTime.GetDateTimeText(),
                    Index = index,
                };
                vmList.Add(vm);

                index++;
            }
            // The list and pager are UI elements, so they are set through the window's Dispatcher.
            this.Dispatcher.Invoke(() => {
                this.mainList.ItemsSource = vmList;
                ps.Refresh((uint)e.ResultData.Data.TotalCount);
            });
        }
    }
}
