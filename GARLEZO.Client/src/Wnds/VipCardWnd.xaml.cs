/*
 * A WPF dialog shows one of several VIP coupon messages, chosen by WndType when the window loads,
 * and runs a server call in two of its modes. Callers set CouponId, WndType and the other
 * properties before showing it. The Loaded handler then sets the texts and visibility and wires
 * the OK button. In activation mode, OK sends the coupon id through ActiveRenderCardItem; in
 * transfer mode, OK validates a phone number and sends it with the id through TranferCouponItem.
 * Both calls end in handlers that show a message and set DialogResult, which closes the window.
 */
using System;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.WebItems.Profiles;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GARLEZO.Client.Views.Wnds
{
    internal class  MaxInfoModel
    {
        public List<PropGroupModel> PropertyGroupList { get; set; }

        /// <summary>
        /// Prints each property group on its own lines, with the groups separated by newlines.
        /// </summary>
        public override string ToString()
        {
            return string.Join("\n", PropertyGroupList);
        }
    }

    internal class PropGroupModel
    {
        public string Name { get; set; }
        public int PropCount { get; set; }
        public List<string> Properties { get; set; }
        /// <summary>
        /// Renders the name, then each property on its own line indented by two spaces; for
        /// example, Name "A" with Properties ["x","y"] gives "A\n  x\n  y". PropCount plays no
        /// part, and Properties must be non-null or string.Join throws.
        /// </summary>
        public override string ToString()
        {
            return Name + "\n  "
                + string.Join("\n  ", Properties);
        }
    }

    /// <summary>
    /// VipCardWnd.xaml 的交互逻辑
    /// </summary>
    public partial class VipCardWnd : Window
    {
        /// <summary>
        /// Coupon sent to the server in both the activation and transfer requests, and passed on to
        /// the success window after a transfer.
        /// </summary>
        public long CouponId { get; set; }
        /// <summary>
        /// Only read in DoActive mode; zero keeps the content line hidden, and any other value is
        /// shown as the number of days the VIP term is extended.
        /// </summary>
        public int SameLevelDays { get; set; }
        public CardWndType WndType { get; set; }
        /// <summary>
        /// TitleX, ContentX and ShowTipX are used only by CustomShow mode.
        /// </summary>
        public string TitleX { get; set; }
        public string ContentX { get; set; }
        public bool ShowTipX { get; set; }

        public VipCardWnd()
        {
            InitializeComponent();
            // All UI setup waits for Loaded, so properties set in an object initializer before
            // ShowDialog are in place when the switch reads them.
            Loaded += VipCardWnd_Loaded;
        }

        /// <summary>
        /// Collapses the given button together with the block element, so the two are hidden as a
        /// pair.
        /// </summary>
        void HideButton(Button btn)
        {
            btn.Visibility = Visibility.Collapsed;
            block.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Makes OK the window's cancel button, so clicking it or pressing Escape closes the
        /// dialog, and hides the cancel button; every result-only mode uses this.
        /// </summary>
        void ShowClose(string title = "关闭")
        {
            btnOK.IsCancel = true;
            btnOK.Content = title;
            HideButton(btnCancel);
        }

        private void VipCardWnd_Loaded(object sender, RoutedEventArgs e)
        {
            switch (WndType)
            {
                // Only this mode and ToTranfer attach a Click handler to OK; in the other modes OK
                // just closes the window through IsCancel.
                case CardWndType.DoActive:
                    txtTitle.Content="是否要激活此卡券？";
                    txtContent.Visibility = Visibility.Collapsed;
                    if (SameLevelDays != 0)
                    {
                        txtContent.Visibility = Visibility.Visible;
                        txtContent.Text = "当前VIP有效期将延长" + SameLevelDays + "天";
                    }
                    btnOK.Click += BtnOK_Click;
                    break;
                case CardWndType.ActiveFailed:
                    txtTitle.Content = "激活失败，请联系客服";
                    ShowClose();
                    txtContent.Visibility = Visibility.Collapsed;
                    break;

                case CardWndType.ActiveFailed3:
                    txtTitle.Content = "激活失败";
                    txtContent.Text = "权限被拒绝";
                    tip.Visibility = Visibility.Visible;
                    ShowClose();
                    break;
                case CardWndType.ActiveFailed2:
                    txtTitle.Visibility = Visibility.Collapsed;
                    tip.Visibility = Visibility.Collapsed;
                    txtContent.Text = "您当前账号等级不可使用此券，请查看";
                    tip.Visibility = Visibility.Visible;
                    ShowClose("确认");
                    break;
                // Cancel stays visible here, and the input box is revealed for
                // ToTranferBtnOK_Click to read.
                case CardWndType.ToTranfer:
                    txtTitle.Visibility = Visibility.Collapsed;
                    txtContent.Text = "请输入您想要转赠人的手机号";
                    btnOK.Content = "确定转赠";
                    btnCancel.Content = "我再想想";
                    btnOK.Click += ToTranferBtnOK_Click;
                    txtInput.Visibility = Visibility.Visible;
                    break;
                case CardWndType.TranferSuccess:
                    txtTitle.Content = "转赠成功";
                    txtContent.Text = "转赠成功，快去通知好友激活使用吧";
                    ShowClose();
                    break;
                case CardWndType.TranferSuccess2:
                    txtTitle.Content = "转赠成功";
                    txtContent.Text = "转赠成功，好友注册本平台账号后即可激活使用";
                    ShowClose();
                    break;
                case CardWndType.TranferFailed:
                    txtTitle.Content = "转赠失败";
                    txtContent.Text = "转赠失败，此账号存在风险";
                    tip.Visibility = Visibility.Visible;
                    ShowClose();
                    break;
                case CardWndType.TranferFailed2:
                    txtTitle.Content = "转赠失败";
                    txtContent.Text = "权限被拒绝";
                    tip.Visibility = Visibility.Visible;
                    ShowClose();
                    break;
                case CardWndType.CustomShow:
                    txtTitle.Content = TitleX;
                    txtContent.Text = ContentX;
                    tip.Visibility = ShowTipX ? Visibility.Visible : Visibility.Collapsed; ;
                    ShowClose();
                    break;
            }
        }

        /// <summary>
        /// Builds the activation request with only the coupon id and starts it; the outcome arrives
        /// in one of the two handlers below.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            ActiveRenderCardItem item = new ActiveRenderCardItem();
            item.SendData = new IdModel() { Id = CouponId };
            item.Errored += ActiveVipCardItem_Errored;
            item.Complated += ActiveRenderCardItem_Complated;

            item.Start();
        }

        /// <summary>
        /// Shows a styled failure message whose middle line comes from GetErrorMsg with the
        /// activation map, followed by a link to the coupon rules, then closes the window with
        /// false.
        /// </summary>
        private void ActiveVipCardItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, null, "", contentex: new List<ContentExModel>() {
                new ContentExModel(@"激活失败", "#FFF")
                {
                    FontSize = 20
                },
                new ContentExModel("\n \n", null)
                {
                    FontSize=8
                },
                new ContentExModel(GetErrorMsg(e.ResultData, StaticActvieErrorExMap), "#FFF"),
                new ContentExModel("\n ", null)
                {
                    FontSize=8
                },
                new ContentExModel("\n更多信息请查看", "#FFF"),
                new ContentExModel("《VIP券使用规则》",null)
                {
                    Url="/news-details.html?id=109#news-content"
                }
                });
            // Dispatcher.Invoke runs the assignment on the window's thread, and setting
            // DialogResult closes the dialog.
            Dispatcher.Invoke(() =>
            {
                this.DialogResult = false;
            });
        }

        private void ActiveRenderCardItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, "成功");
                this.DialogResult = true;
            });
            
        }

        private void ToTranferBtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Accepts exactly 11 digits: a 1, then a digit from 3 to 9, then nine more digits. A
            // 10-digit entry, or one with spaces, stops here before any request is sent.
            Regex rg = new Regex(@"^1[3456789]\d{9}$");
            if (!rg.IsMatch(txtInput.Text))
            {
                MsgBoxEx.ShowMsg(this, "手机号不合法");
                return;
            }
            TranferCouponItem item = new TranferCouponItem();
            item.SendData = new TranferCouponModel() { Id = CouponId, Phone = txtInput.Text };
            item.Errored += TranferCouponItem_Errored;
            item.Complated += TranferCouponItem_Complated;

            item.Start();
        }

        /// <summary>
        /// The outer key is the result Code and the inner key is the sub-code carried in ExtraMsg;
        /// only Code 1 has local texts, for sub-codes 1 to 4.
        /// </summary>
        public static Dictionary<int, Dictionary<int, string>> StaticTranferErrorExMap = new Dictionary<int, Dictionary<int, string>>()
        {
            {1, new Dictionary<int, string>(){ {1, "此券不可转赠" }, { 2, "非VIP用户不可转赠此券" }, { 3, "您的账户中已存在此券" }, { 4, "VIP用户不可接收此券" }, } }
        };

        public static Dictionary<int, Dictionary<int, string>> StaticActvieErrorExMap = new Dictionary<int, Dictionary<int, string>>()
        {
            {1, new Dictionary<int, string>(){ {1, "此券有激活需要的转增次数要求且需求转增次数大于当前的以转增次数" }, { 2, "您的账户已有正在使用的渲染券" }, { 3, "您的账号已激活两张VIP券" }, { 4, "您当前账号等级不可使用此券" }
            } }
        };
        /// <summary>
        /// Looks up result.Code, then the sub-code, and returns the local text only when both keys
        /// exist. For example, Code 1 with sub-code 3 in the activation map gives its third entry,
        /// while Code 2 or sub-code 5 falls back to the result's own error message.
        /// </summary>
        public static string GetErrorMsg(ApiResultBasic result, Dictionary<int, Dictionary<int, string>> map)
        {
            Dictionary<int, string> subCodeMessages;
            if (map.TryGetValue(result.Code, out subCodeMessages))
            {
                string msg;
                // ExtraMsg is unboxed as a long and then narrowed to int, so the sub-code must
                // arrive as a boxed long.
                if(subCodeMessages.TryGetValue((int)(long)result.ExtraMsg, out msg))
                {
                    return msg;
                }
            }
            return result.GetErrorMsg();
        }

        /// <summary>
        /// Same layout as the activation failure, but the middle line uses the transfer error
        /// texts.
        /// </summary>
        private void TranferCouponItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, null, "", contentex: new List<ContentExModel>() {
                new ContentExModel(@"转赠失败", "#FFF")
                {
                    FontSize = 20
                },
                new ContentExModel("\n \n", null)
                {
                    FontSize=8
                },
                new ContentExModel(GetErrorMsg(e.ResultData, StaticTranferErrorExMap), "#FFF"),
                new ContentExModel("\n ", null)
                {
                    FontSize=8
                },
                new ContentExModel("\n更多信息请查看", "#FFF"),
                new ContentExModel("《VIP券使用规则》",null)
                {
                    Url="/news-details.html?id=109#news-content"
                }
                });
            Dispatcher.Invoke(() =>
            {
                this.DialogResult = false;
            });
        }

        /// <summary>
        /// Opens a nested TranferSuccess window owned by this one, waits until it is closed, then
        /// closes this window with true.
        /// </summary>
        private void TranferCouponItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            Dispatcher.Invoke(() =>
            {
                var wnd = new VipCardWnd() { Owner = this, WndType = CardWndType.TranferSuccess, CouponId = CouponId };
                wnd.ShowDialog();
                this.DialogResult = true;
            });

        }

        /// <summary>
        /// Opens the coupon rules page through WebSiteStart; the failure messages link the same
        /// page by relative path.
        /// </summary>
        private void VipFileShow_Click(object sender, RoutedEventArgs e)
        {
            WebSiteStart.Start(@"http://www.renderportal.example/news-details.html?id=109#news-content", "VIP券使用规则", false, false);
        }
    }
}
