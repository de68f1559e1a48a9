/*
 * Asks a remote endpoint for a launch link built from the stored uin, visitor id and key, then
 * opens that link through the shell. CallQQ shows a busy cursor, fetches and unwraps a JSONP
 * reply, and deserializes it into QQR. It launches data.sign only when r is 0 and
 * IsTencentProtocol accepts it. Errors appear in message boxes, with a registry check setting a
 * missing handler apart from other launch failures.
 */
using SolreRa.Shared.Recorder;
using System;
using System.Net;
using System.Net.Http;
using System.Windows;

namespace GARLEZO.Basic.Services.Third
{
    public class QQ
    {
        /// <summary>
        /// Shape of the unwrapped JSON reply: r is the status, with 0 treated as success, and
        /// data.sign is the link that gets opened.
        /// </summary>
        private class QQR
        {
            public int r { get; set; }
            public QQr2 data { get; set; }
        }
        private class QQr2
        {
            public string sign { get; set; }
            public string message { get; set; }
            public string rkey { get; set; }
            public string sigT { get; set; }
            public string clkID { get; set; }
        }
        string uin = "YOUR_KF_UIN";
        string guid = "YOUR_VISITOR_ID";
        string key = "YOUR_KEY";

        public QQ(string uin, string visitorid, string key) : this()
        {
            this.uin = uin;
            this.guid = visitorid;
            this.key = key;
        }

        public QQ()
        {
        }

        public async void CallQQ()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;
            string txt = "";
            // line starts the error text: 0 means the failure came before it was set to 2 just
            // ahead of the request, and 2 means the request or parsing failed.
            int line = 0;
            QQR reply = null;
            try
            {
                string url = "https://admin.qidian.qq.com/tp/wpaCall/getProtocol?kfuin=" + uin + "&kfext=" + uin + "&visitorId=" + guid + "&visitorid=" + guid + "&fid=297&key=" + key + "&cate=1&type=3&ftype=&tptype=1&tpForm=1&roleKey=roleQQ&roleValue=1&roleUin=176184&pid=piyu5u.bnetw.k4kyy51v&clickid=sqqfr1.xymfjg.k4kyypl7&qid=w2cwwk.q2af5i.k4kmc48s&env=production&eptype=1&clickType=1&roleData=176184&isKfuin=1&callback=JSONP_CB_2_1577258461238_353&cb=JSONP_CB_2_1577258461238_353";
                // This sets TLS 1.2 process-wide through ServicePointManager, not just for this
                // request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpClient hc = new HttpClient(new HttpClientHandler() { Proxy = null, UseCookies = false });
                line = 2;
                string res = await hc.GetStringAsync(url);
                Logger.Info.LogRaw("callQQ:" + res);
                // Removes the JSONP wrapper by keeping the text after the first '(' minus the
                // final character; for example, f({"r":0}) gives {"r":0}.
                int p = res.IndexOf("(");
                txt = res.Substring(p + 1, res.Length - p - 2);
                reply = Newtonsoft.Json.JsonConvert.DeserializeObject<QQR>((txt));
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show(line + ex.ToString() + "\n" + ServicePointManager.SecurityProtocol);
                return;
            }
            // Malformed JSON is handled by the catch above; an empty result is reported here.
            System.Windows.Input.Mouse.OverrideCursor = null;
            // A null result, such as from the text null, makes the unwrapped text appear as it is.
            if (reply == null)
            {
                System.Windows.MessageBox.Show(txt);
                return;
            }
            // A success reply is still refused unless sign is an absolute URI with the scheme
            // IsTencentProtocol expects.
            if (reply.r == 0 && !IsTencentProtocol(reply.data?.sign))
            {
                Logger.Error.LogRaw("callQQ: unexpected sign " + reply.data?.sign);
                MsgBoxEx.ShowMsg(this, Languages.LanguageS.GetConstText("Error_Startup"));
            }
            else if (reply.r == 0)
            {
                try
                {
                    System.Diagnostics.Process pr = new System.Diagnostics.Process();
                    pr.StartInfo.FileName = reply.data.sign;
                    pr.StartInfo.UseShellExecute = true;
                    pr.Start();
                }
                catch (Exception ex)
                {
                    // After a launch failure, looks up the scheme's class registration; if its URL
                    // Protocol value is a string naming no existing file, Error_HasnotQQ is shown
                    // and nothing is logged.
                    Microsoft.Win32.RegistryKey hKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("tencent");
                    if (hKey != null)
                    {
                        object urlProtocol = hKey.GetValue("URL Protocol");
                        if (urlProtocol is string && !System.IO.File.Exists(urlProtocol as string))
                        {
                            MsgBoxEx.ShowMsg(this, Languages.LanguageS.GetConstText("Error_HasnotQQ"));
                            return;
                        }
                    }

                    // Every other launch failure, including a missing registry key, shows the
                    // generic startup error and logs the exception.
                    MsgBoxEx.ShowMsg(this, Languages.LanguageS.GetConstText("Error_Startup"));

                    Logger.Error.LogRaw(ex.ToString());
                }
            }
            else
            {
                System.Windows.MessageBox.Show(txt);
            }
        }

        /// <summary>
        /// Accepts only a non-empty absolute URI whose scheme matches, ignoring case.
        /// </summary>
        private static bool IsTencentProtocol(string sign)
        {
            Uri uri;
            return !string.IsNullOrEmpty(sign)
                && Uri.TryCreate(sign, UriKind.Absolute, out uri)
                && string.Equals(uri.Scheme, "tencent", StringComparison.OrdinalIgnoreCase);
        }
    }
}
