/*
 * Lets the user set four options (coupon, zip download, free use, 96-hour render time) for a list
 * of sub-users at once. Each checkbox starts from a nullable initial value and counts as unchanged
 * while its label still ends with the unchanged suffix. The first change removes that suffix.
 * Saving encodes each box as 0 (unchanged), 1 (checked) or 2 (unchecked) and sends all four codes
 * with the selected user IDs.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Kx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// SubuserChangePWnd.xaml 的交互逻辑
    /// </summary>
    public partial class SubuserChangePWnd : Window
    {
        /// <summary>
        /// Label suffix that marks a checkbox as not yet touched; GetCheckedValue and PCheckChanged
        /// both test for it.
        /// </summary>
        const string unchanged = "-未修改";
        
        public List<NameIdModel> SelectUserList { get; set; }

        /// <summary>
        /// These nullable initial states are copied to the checkboxes on load, where null shows as
        /// the indeterminate state.
        /// </summary>
        public bool? UseCoupon { get; set; }

        public bool? DownloadZip { get; set; }

        public bool? UseFree { get; set; }

        public bool? UseRender96Time { get; set; }

        public SubuserChangePWnd()
        {
            InitializeComponent();
            this.Loaded += SubuserChangePWnd_Loaded;
        }

        private void SubuserChangePWnd_Loaded(object sender, RoutedEventArgs e)
        {
            ckCoupon.IsChecked = this.UseCoupon;
            ckDownZip.IsChecked = this.DownloadZip;
            ckFree.IsChecked = this.UseFree;
            ckRender96.IsChecked = this.UseRender96Time;
        }

        private void PCheckChanged(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            var text = checkBox.Content as string;
            // Only the first change strips the suffix; for example "优惠券-未修改" becomes "优惠券", and
            // later changes leave the label alone.
            if (text.EndsWith(unchanged))
            {
                checkBox.Content = text.Substring(0, text.Length - unchanged.Length);
            }
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            var useCoupon = GetCheckedValue(ckCoupon);
            var downloadZip = GetCheckedValue(ckDownZip);
            var useFree = GetCheckedValue(ckFree);
            var useRender96Time = GetCheckedValue(ckRender96);
            // If every code is 0 the request is skipped, since nothing was touched.
            if (useCoupon == 0 && downloadZip == 0 && useFree == 0 && useRender96Time == 0)
            {
                this.ShowMsg("未修改");
                return;
            }
            // The save button stays disabled until the request fails; on success the dialog
            // closes.
            btnSave.IsEnabled = false;
            var item = new UpdateSubuserInfosItem()
            {
                SendData = new UpdateSubuserInfosModel()
                {
                    Ids = SelectUserList.Select(m => m.Id).ToList(),
                    UseCoupon = useCoupon,
                    DownloadZipFile = downloadZip,
                    UseFree = useFree ,
                    UseRender96Time = useRender96Time
                }
            };
            item.Complated += UpdateSubuserInfosItem_Complated;
            item.Errored += UpdateSubuserInfosItem_Errored;
            item.Start();
        }

        private void UpdateSubuserInfosItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.ShowMsg("修改出错");
                btnSave.IsEnabled = true;
            });
        }

        private void UpdateSubuserInfosItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.ShowMsg("成功");
                // Setting DialogResult closes the dialog and reports success to the caller.
                this.DialogResult = true;
            });
        }

        private int GetCheckedValue(CheckBox ck)
        {
            // The codes are 0 while the suffix remains, 1 for checked and 2 for unchecked.
            if ((ck.Content as string).EndsWith(unchanged))
            {
                return 0;
            }
            else
            {
                if (ck.IsChecked.Value)
                    return 1;
                else
                    return 2;
            }
        }
    }
}
