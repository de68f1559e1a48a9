/*
 * Shows a modal dialog whose title, text, buttons and click handlers are set in Loaded from
 * WndType. It covers confirming activation of the coupon identified by CouponId, entering a phone
 * number to transfer it, and several result screens. Callers must set WndType and CouponId before
 * showing the window, because Loaded reads them. For DoActive and ToTranfer, the OK button starts
 * a web API call. Its Errored and Complated handlers close this dialog with DialogResult true and
 * show a message box. A successful transfer first opens a nested copy of this window in
 * TranferSuccess mode.
 */
using System.Text.RegularExpressions;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Client.Views.Wnds;

/// <summary>
/// RenderCardWnd.xaml 的交互逻辑
/// </summary>
public partial class RenderCardWnd : Window
{
    public RenderCardWnd()
    {
        InitializeComponent();
        Loaded += RenderCardWnd_Loaded;
    }

    /// <summary>
    /// Sent as Id in both the activation and transfer requests, and copied to the nested success
    /// dialog.
    /// </summary>
    public long CouponId { get; set; }

    /// <summary>
    /// Read only once, when the window loads, so changing it after showing has no effect on the
    /// layout.
    /// </summary>
    public CardWndType WndType { get; set; }

    /// <summary>
    /// Hides the element named block as well as the given button, so both disappear together.
    /// </summary>
    private void HideButton(Button btn)
    {
        btn.Visibility = Visibility.Hidden;
        block.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Makes OK the cancel button, so Esc and OK both close the window. It also leaves OK as the
    /// only visible button. No Click handler is added in these modes, so closing depends on
    /// IsCancel.
    /// </summary>
    private void ShowClose()
    {
        btnOK.IsCancel = true;
        btnOK.Content = "关闭";
        HideButton(btnCancel);
    }

    /// <summary>
    /// Only DoActive, ActiveFailed2 and ToTranfer attach Click handlers to OK. The other modes
    /// leave OK without a handler.
    /// </summary>
    private void RenderCardWnd_Loaded(object sender, RoutedEventArgs e)
    {
        switch (WndType)
        {
            case CardWndType.DoActive:
                txtTitle.Content = "是否确定激活？";
                txtContent.Text = "激活后的渲染券金额将进入到您账户中\n将不可再转赠哟";
                txtContent.Margin = new Thickness(0, 30, 0, 0);
                btnOK.Click += BtnOK_Click;
                break;
            case CardWndType.ActiveFailed:
                txtTitle.Content = "激活失败，请联系客服";
                txtContent.Visibility = Visibility.Hidden;
                break;
            case CardWndType.ActiveFailed2:
                txtTitle.Content = "激活失败";
                txtContent.Text = "账户已有正在使用的渲染券。\n具体请查看渲染券使用规则或联系客服";
                tip.Visibility = Visibility.Visible;
                // In ActiveFailed2, OK just closes the dialog with DialogResult true.
                btnOK.Click += (ss, ee) =>
                {
                    DialogResult = true;
                };
                btnCancel.Visibility = Visibility.Hidden;
                break;
            case CardWndType.ToTranfer:
                txtTitle.Visibility = Visibility.Hidden;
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
                txtContent.Text = "转赠成功，好友注册渲影账号后即可激活使用";
                ShowClose();
                break;
            case CardWndType.TranferFailed:
                txtTitle.Content = "转赠失败";
                txtContent.Text = "转赠失败，此账号存在风险";
                ShowClose();
                break;
            case CardWndType.ActiveFailed3:
                break;
        }
    }

    private void BtnOK_Click(object sender, RoutedEventArgs e)
    {
        // Each click creates a new request object and subscribes to its events before Start.
        var api = new ActiveRenderCardItem
        {
            SendData = new IdModel { Id = CouponId }
        };
        api.Errored += ActiveRenderCardItem_Errored;
        api.Complated += ActiveRenderCardItem_Complated;
        api.Start();
    }

    private void ActiveRenderCardItem_Errored(object sender, GARLEZO.Basic.Services.WebApis.ApiEventArgs<GARLEZO.Basic.Services.WebApis.ApiResultBasic> e)
    {
        // Sets DialogResult first so this dialog closes. After a 400 ms delay it shows the error
        // message box with this window as owner.
        Dispatcher.Invoke(async () =>
        {
            DialogResult = true;
            await Task.Delay(400);
            // The detail line comes from VipCardWnd.GetErrorMsg with the activation error map. It
            // is followed by a link to the coupon rules page.
            MsgBoxEx.ShowMsg(this, null, "", null, 0, null, new List<ContentExModel>
            {
                new ContentExModel("激活失败", "#FFF"){ FontSize=20 },
                new ContentExModel("\n \n"){ FontSize=8 },
                new ContentExModel(VipCardWnd.GetErrorMsg(e.ResultData, VipCardWnd.StaticActvieErrorExMap), "#FFF"),
                new ContentExModel("\n "){ FontSize=8 },
                new ContentExModel("\n更多信息请查看", "#FFF"),
                new ContentExModel("《渲染券使用规则》"){ Url= "/news-details.html?id=84#news-content" },
                new ContentExModel("或联系客服", "#FFF"),
            });
        });
    }

    private void ActiveRenderCardItem_Complated(object sender, GARLEZO.Basic.Services.WebApis.ApiEventArgs<GARLEZO.Basic.Services.WebApis.ApiResultBasic> e)
    {
        Dispatcher.Invoke(() =>
        {
            MsgBoxEx.ShowMsg(this, "成功");
            DialogResult = true;
        });
    }

    private void ToTranferBtnOK_Click(object sender, RoutedEventArgs e)
    {
        // 正则表达式验证是否是手机
        Regex reg = new("^1[3456789]\\d{9}$");
        // The pattern needs exactly 11 digits, starting with 1 and then a digit from 3 to 9. For
        // example, 13812345678 passes and 12812345678 fails. On failure, no request is sent and
        // the dialog stays open.
        if (!reg.IsMatch(txtInput.Text))
        {
            MsgBoxEx.ShowMsg(this, "手机号不合法");
            return;
        }

        var api = new TranferCouponItem
        {
            SendData = new TranferCouponModel
            {
                Id = CouponId,
                Phone = txtInput.Text
            }
        };
        api.Errored += TranferCouponItem_Errored;
        api.Complated += TranferCouponItem_Complated;
        api.Start();
    }

    private void TranferCouponItem_Errored(object sender, GARLEZO.Basic.Services.WebApis.ApiEventArgs<GARLEZO.Basic.Services.WebApis.ApiResultBasic> e)
    {
        // Uses the same message layout as the activation error, but looks up the text with the
        // transfer error map.
        MsgBoxEx.ShowMsg(this, null, "", null, 0, null, new List<ContentExModel>
        {
            new ContentExModel("转赠失败", "#FFF"){ FontSize=20 },
            new ContentExModel("\n \n"){ FontSize=8 },
            new ContentExModel(VipCardWnd.GetErrorMsg(e.ResultData, VipCardWnd.StaticTranferErrorExMap), "#FFF"),
            new ContentExModel("\n "){ FontSize=8 },
            new ContentExModel("\n更多信息请查看", "#FFF"),
            new ContentExModel("《渲染券使用规则》"){ Url= "/news-details.html?id=84#news-content" },
            new ContentExModel("或联系客服", "#FFF"),
        });
        Dispatcher.Invoke(() =>
        {
            DialogResult = true;

        });
    }

    private void TranferCouponItem_Complated(object sender, GARLEZO.Basic.Services.WebApis.ApiEventArgs<GARLEZO.Basic.Services.WebApis.ApiResultBasic> e)
    {
        Dispatcher.Invoke(() =>
        {
            // ShowDialog blocks until the nested success dialog closes. Only then does this dialog
            // close with DialogResult true. The nested dialog always uses TranferSuccess, never
            // TranferSuccess2.
            RenderCardWnd wnd = new()
            {
                Owner = this,
                WndType = CardWndType.TranferSuccess,
                CouponId = CouponId
            };
            wnd.ShowDialog();
            DialogResult = true;
        });
    }

    private void tip_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Opens the same rules page in the browser that the error messages link to by relative
        // path.
        WebSiteStart.Start("https://www.render-portal.example/news-details.html?id=84#news-content", "渲染券使用规则");
    }
}
