/*
 * Opens a URL with the system's default handler, optionally after a confirmation prompt and
 * optionally through a registered login callback. Start normalises the request and may ask first,
 * and StartImpl picks the login route or the direct one. OpenWebSiteAction does the launch and
 * offers to copy the URL when nothing can open it.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Languages;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Basic.Services.Shell
{
    public class WebSiteStart
    {
        /// <summary>
        /// 用于登录一些网站用的回调函数
        /// </summary>
        public static LoginWebSiteCallBack LoginWebSiteCallBackFunc { get; set; }


        public static void Start(string url, string title = "", bool ask = false, bool withLoginStatus = false)
        {
            // 开始阶段是判断如果后缀是#login则是需要携带登录web
            if (!withLoginStatus && url.EndsWith("#login"))
            {
                withLoginStatus = true;
                // Strips the six-character #login marker, so "page#login" becomes "page" with
                // withLoginStatus set; an explicit true skips this check and keeps any suffix.
                url = url.Substring(0, url.Length - 6);
            }
            if (ask)
            {
                // Nothing opens until the user picks OK; title is placed into the format text, and
                // Cancel does nothing.
                MsgBoxEx.ShowMsg(0, string.Format(LanguageS.GetConstText("WebSite.StartTipFormat"), title), null, new System.Collections.Generic.List<Models.ShowMsg.MsgHandler>()
                {
                    new Models.ShowMsg.MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), () =>{ StartImpl(url, withLoginStatus);}),
                    new Models.ShowMsg.MsgHandler(LanguageS.GetConstText("MsgBox.Cancel")),
                });
                return;
            }

            StartImpl(url, withLoginStatus);
        }

        /// <summary>
        /// url is what gets launched; shownUrl is what is shown and copied if no handler exists. Both
        /// are the same except when the login callback supplies a different one.
        /// </summary>
        private static void OpenWebSiteAction(string url, string shownUrl)
        {
            try
            {
                new System.Diagnostics.Process
                {
                    // UseShellExecute lets the shell choose the handler registered for the URL.
                    StartInfo = new System.Diagnostics.ProcessStartInfo() { FileName = url, UseShellExecute = true }
                }.Start();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A Win32Exception is taken to mean no handler opened the URL, so the user is
                // offered a copy of shownUrl; any other exception is dropped.
                MsgBoxEx.ShowMsg(0, string.Format(LanguageS.GetConstText("WebSite.NotStartToCopyTipFormat"), shownUrl), null, new System.Collections.Generic.List<Models.ShowMsg.MsgHandler>()
                    {
                        new Models.ShowMsg.MsgHandler(LanguageS.GetConstText("CopyTitle"), ()=>{Clipboard.Copy(shownUrl);}),
                        new Models.ShowMsg.MsgHandler(LanguageS.GetConstText("MsgBox.Close")),
                    });
            }
            catch (Exception)
            {
            }
        }

        private static void StartImpl(string url, bool withLoginStatus)
        {
            // The callback receives OpenWebSiteAction to call when ready; with no callback
            // registered, the login flag has no effect and the URL opens directly.
            if (withLoginStatus && LoginWebSiteCallBackFunc != null)
            {
                // 需要登录后开始带参数开
                LoginWebSiteCallBackFunc(url, OpenWebSiteAction);
            }
            else
            {
                OpenWebSiteAction(url, url);
            }
        }

    }
}
