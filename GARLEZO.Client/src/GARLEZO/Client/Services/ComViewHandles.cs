/*
 * Wires the client's UI services into shared hooks at startup: message boxes, notifications,
 * SSL-error prompts, host and header builders for API calls, session relogin and emoji updates.
 * InitComViews must run before the message and notification hooks fire, because those handlers
 * rely on AppCurrent for dispatching. Messages and notifications are moved onto the UI thread
 * through DispatcherInvoke, then checked for duplicates against the static collections, which the
 * show paths touch only on that thread.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace GARLEZO.Client.Services
{
    public static class ComViewHandles
    {
        /// <summary>
        /// Set by InitComViews; its Dispatcher decides which thread runs message and notification
        /// windows.
        /// </summary>
        private static Application AppCurrent;
        /// <summary>
        /// Open notification windows keyed by UniqueId, so a repeat notification bumps the existing
        /// window instead of opening another.
        /// </summary>
        private static Dictionary<string, NotifyItemWnd> NotifyShowingHas = new Dictionary<string, NotifyItemWnd>();
        /// <summary>
        /// Text keys of message boxes currently open, used to suppress an identical message while
        /// one is still showing.
        /// </summary>
        private static HashSet<string> MsgShowingHas = new HashSet<string>();
        /// <summary>
        /// Open message boxes keyed by UniqueId, letting CloseMsg close one from outside.
        /// </summary>
        private static Dictionary<string, Window> MsgShowingDic = new Dictionary<string, Window>();
        public static void CloseMsg(string uid)
        {
            if (uid != null && MsgShowingDic.TryGetValue(uid, out var wnd))
            {
                // Setting DialogResult closes a window shown with ShowDialog, which ends the
                // blocking call in ShowMsg and runs its cleanup.
                wnd.DialogResult = false;
            }
        }
        /// <summary>
        /// Set once the SSL prompt has been shown, so later SSL errors do not raise it again.
        /// </summary>
        private static bool isShowedSslError = false;

        //此处注意构造顺序
        public static void InitComViews(this Application application)
        {
            //提示SSL证书更新
            ApiBasic.SslError = () =>
            {
                if (isShowedSslError) return;
                ShowSSLError();
            };
            AppCurrent = application;
            MsgBoxEx.MsgShowAction = MsgShowActionProc;
            MsgBoxEx.NotifyShowAction = NotifyShowActionProc;
            //新通知刷新打开的通知列表
            GARLEZO.Basic.LocalStorage.NotifyAdded = notify => DispatcherInvoke(m => NotifiesWnd.NotifyWndCurrent?.NewNotifyArrive(), notify);
            //重复登录退出处理
            KillController.OtherLoginKilledThis += DefaultFuncs.OnOtherLoginKillThis;
            //默认Query参数构造函数
            ApiBasic.BuilderDefaultQueryFunc = DefaultFuncs.BuilderDefaultQueryFunc;
            //默认Host构造函数
            ApiBasic.BuilderDefaultHost = DefaultFuncs.BuilderDefaultHost;
            //依据数据中心返回Host的函数
            ApiBasic.BuildDataCenterHost = (api, dc, isupload, isTransfer) =>
            {
                // A specific dc keeps the caller's upload flag, while falling back to the stored
                // data center passes null instead. Example: dc -1 with DatabaseInDataCenter 2
                // calls GetIpHost(2, server, null, isTransfer); if both are -1 the default host is
                // used.
                bool? up = isupload;
                if (dc == -1)
                {
                    dc = ApiBasicItemChooseIpEx.DatabaseInDataCenter;
                    if (dc == -1)
                    {
                        return DefaultFuncs.BuilderDefaultHost();
                    }

                    up = null;
                }
                // Server index stays 0 unless the api supplies its own through ICanServerItem.
                int server = 0;
                if (api is ICanServerItem canServerItem)
                {
                    server = canServerItem.Server;
                }
                return api.GetIpHost(dc, server, up, isTransfer);
            };
            //api headers 重写
            ApiBasic.BuilderDefaultHeadersFunc = () => { return new Dictionary<string, string>() { { "x-client-type", application.GetApp().GetClientType().ToString() } }; };

            //登录过期处理
            SesstionServices.InitSesstion(DefaultFuncs.Relogin);
            //带登录状态打开网页
            WebSiteStart.LoginWebSiteCallBackFunc = GARLEZO.Renders.Services.WebSiteOpen.WebSiteWithLoginStatus.WebSiteWithLoginStatusCallback;
            //表情包更新
            GARLEZO.Renders.Services.Emojis.EmojiService.InitUpdate();
        }

        /// <summary>
        /// Runs the action directly when already on the UI thread, otherwise queues it on the
        /// dispatcher; being async void, callers on other threads return without waiting for it.
        /// </summary>
        private static async void DispatcherInvoke<TParam>(Action<TParam> action, TParam param)
        {
            if (AppCurrent.Dispatcher.Thread == Thread.CurrentThread)
            {
                action(param);
            }
            else
            {
                await AppCurrent.Dispatcher.InvokeAsync(() =>
                {
                    action(param);
                });
            }
        }

        private static void NotifyShowActionProc(MsgBoxModel msg)
        {
            DispatcherInvoke(ShowNotify, msg);
        }
        private static void ShowNotify(MsgBoxModel msg)
        {
            // Notifications without a UniqueId are never tracked, so each one opens its own
            // window.
            if (msg.UniqueId != null && NotifyShowingHas.TryGetValue(msg.UniqueId, out NotifyItemWnd wnd))
            {
                wnd.AppendIndex();
            }
            else
            {
                wnd = new NotifyItemWnd
                {
                    Model = msg
                };
                if (msg.UniqueId != null)
                {
                    // The entry is dropped on close so a later notification with the same id opens
                    // a fresh window.
                    wnd.Closed += (sender, args) =>
                    {
                        NotifyShowingHas.Remove(msg.UniqueId);
                    };
                    NotifyShowingHas.Add(msg.UniqueId, wnd);
                }
                wnd.Show();
            }
        }


        private static void MsgShowActionProc(MsgBoxModel msg)
        {
            DispatcherInvoke(ShowMsg, msg);
        }
        private static void ShowMsg(MsgBoxModel msg)
        {
            // The duplicate key combines title, content and the ContentEx texts joined by
            // semicolons; for title A, content B and no extras it is A|B followed by a newline.
            var msgHas = $"{msg.Title}|{msg.Content}\n{(msg.ContentEx == null ? "" : string.Join(";", msg.ContentEx.Select(m => m.Text)))}";
            // A message is skipped if the same text is already showing or its UniqueId already has
            // an open box.
            if (MsgShowingHas.Contains(msgHas) || (!string.IsNullOrEmpty(msg.UniqueId) && MsgShowingDic.ContainsKey(msg.UniqueId))) return;
            MsgShowingHas.Add(msgHas);
            MsgBox msgbox = new MsgBox
            {
                MsgBoxModel = msg
            };
            if (!string.IsNullOrEmpty(msg.UniqueId))
            {
                MsgShowingDic.Add(msg.UniqueId, msgbox);
            }
            // Owner choice: the first active application window, else the main window if it is
            // visible; with no owner the box is centred on screen.
            if (msgbox.Owner == null && AppCurrent.MainWindow != msgbox)
            {
                foreach (Window item in AppCurrent.Windows)
                {
                    if (item.IsActive)
                    {
                        msgbox.Owner = item;
                        break;
                    }
                }
                if (msgbox.Owner == null && AppCurrent.MainWindow.IsVisible)
                {
                    msgbox.Owner = AppCurrent.MainWindow;
                }
            }
            if (msgbox.Owner == null)
            {
                msgbox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // ShowDialog blocks until the box closes, so the tracking entries below stay in place
            // for the whole time it is visible.
            msgbox.ShowDialog();
            if (msg.UniqueId != null)
            {
                MsgShowingDic.Remove(msg.UniqueId);
            }
            MsgShowingHas.Remove(msgHas);
        }

        public static void ShowSSLError()
        {
            isShowedSslError = true;
            // Offers three choices: contacting support; self-install, which opens the application
            // folder at isrgrootx1.der, shows an instruction and then shuts the application down;
            // or closing with no action.
            MsgBoxEx.ShowMsg(0, "当前证书需更新，请联系客服微信处理或自行定位安装。", "提示",
                new List<MsgHandler> {
                            new MsgHandler("联系客服", () =>
                            {
                                new GARLEZO.Basic.Services.Third.WeChat().Call();
                        }),
                new MsgHandler("自行安装", ()=>{
                    ExplorerEx.OpenDir(AppDomain.CurrentDomain.BaseDirectory, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "isrgrootx1.der"));
                    MsgBoxEx.ShowMsg(0,"双击文件进行安装，安装完成后请重启电脑。");
                    Application.Current.Shutdown();
                }),
                new MsgHandler("关闭", null) });
        }
    }
}
