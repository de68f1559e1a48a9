using GARLEZO.Renders.Services.App;
using System;
using System.Collections.Generic;
using System.Windows;

namespace GARLEZO.Client.Services
{
    /// <summary>
    /// What ComViewHandles hands the web base and the push channel: the host and query every call
    /// carries, and what happens when the session ends elsewhere.
    /// </summary>
    public static class DefaultFuncs
    {
        /// <summary>
        /// Query pairs every call carries: none beyond each item's own.
        /// </summary>
        public static Dictionary<string, string> BuilderDefaultQueryFunc()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// The service's host: ConstText.DefaultAliyunHost, which the setting GARLEZO_API_HOST replaces when set.
        /// </summary>
        public static string BuilderDefaultHost()
        {
            return ConstText.DefaultAliyunHost;
        }

        /// <summary>
        /// The session has expired: back to the login window.
        /// </summary>
        public static void Relogin()
        {
            LogoutWithMsg("登录已过期，请重新登录。");
        }

        /// <summary>
        /// The account has logged in elsewhere and this session was ended.
        /// </summary>
        public static void OnOtherLoginKillThis(object sender, EventArgs e)
        {
            LogoutWithMsg("您的账号已在其他地方登录，当前登录已退出。");
        }

        private static void LogoutWithMsg(string msg)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                (Application.Current.MainWindow as GARLEZO.Basic.Services.App.IMainWnd)?.NoCheckLogout();
                MsgBoxEx.ShowMsg(null, msg);
            });
        }
    }
}
