/*
 * Opens a fixed web page in the user's default browser: WeChat.Call passes the address to
 * WebSiteStart.Start, which launches it through the shell.
 */
using System;
using System.Net.Http;
using Microsoft.Win32;
using System.Diagnostics;

namespace GARLEZO.Pictures.Uninstall.Third
{
    public class WeChat
    {
        public void Call()
        {
            WebSiteStart.Start("https://work.weixin.qq.com/kfid/YOUR_KF_ID");
        }

    }


    public class WebSiteStart
    {
        public static void Start(string url)
        {
            // Any launch failure is swallowed, so callers get no signal that the page did not
            // open.
            try
            {
                // UseShellExecute lets the operating system hand the URL to its registered handler
                // instead of treating it as an executable path.
                Process p = new Process() { StartInfo = new ProcessStartInfo { FileName = url, UseShellExecute = true } };
                p.Start();
            }
            catch (Exception)
            {

            }


        }
    }
}
