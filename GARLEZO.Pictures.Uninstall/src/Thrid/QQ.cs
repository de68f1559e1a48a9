/*
 * Asks a remote service for a launch target and opens it through the shell. CallQQ fetches a JSONP
 * reply, strips the callback wrapper and reads the JSON into QQR. When the r field is 0, it starts
 * data.sign with shell execution. The wait cursor is shown during the request and cleared on every
 * path.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Windows.Input;
using Microsoft.Win32;
using System.Diagnostics;

namespace GARLEZO.Pictures.Uninstall.Thrid
{
    public class QQ
    {
        /// <summary>
        /// The parameterless constructor keeps these initial values; the other constructor replaces
        /// all three.
        /// </summary>
        private string uin = "YOUR_QQ_UIN";
        string guid = "YOUR_VISITOR_ID";
        string key = "YOUR_KEY";

        public QQ(string uin, string visitorid, string key)
        {
            this.uin = uin;
            this.guid = visitorid;
            this.key = key;
        }

        public QQ()
        {
        }

        public async Task CallQQ()
        {
            Mouse.OverrideCursor = Cursors.AppStarting;

            string json = "";
            try
            {
                // This setting is process-wide and applies to every later connection, not only to
                // this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpClient client = new HttpClient();
                string msg = await client.GetStringAsync($"https://admin.qidian.qq.com/tp/wpaCall/getProtocol?kfuin=" + uin + "&kfext=" + uin + "&visitorId=" + guid + "&visitorid=" + guid + "&fid=297&key=" + key + "&cate=1&type=3&ftype=&tptype=1&tpForm=1&roleKey=roleQQ&roleValue=1&roleUin=176184&pid=piyu5u.bnetw.k4kyy51v&clickid=sqqfr1.xymfjg.k4kyypl7&qid=w2cwwk.q2af5i.k4kmc48s&env=production&eptype=1&clickType=1&roleData=176184&isKfuin=1&callback=JSONP_CB_2_1577258461238_353&cb=JSONP_CB_2_1577258461238_353");
                int index = msg.IndexOf("(");
                // The slice keeps the text between the first "(" and the last character. For
                // "cb({...})", "(" is at index 2, so Substring(3, 9 - 2 - 2) returns "{...}".
                json = msg.Substring(index + 1, msg.Length - index - 2);
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            // A parse failure leaves reply null, so nothing is started.
            QQR reply = null;
            try
            {
                reply = JsonConvert.DeserializeObject<QQR>(json);
            }
            catch (Exception)
            {
            }
            Mouse.OverrideCursor = null;
            if (reply != null && reply.r == 0)
            {
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = reply.data.sign;
                    // Shell execution lets sign be a protocol link rather than a file path.
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
                catch (Exception)
                {
                    // Looks at the "tencent" URL scheme registration when the launch fails, and
                    // returns early if its URL Protocol value names a file that doesn't exist.
                    RegistryKey regTencent = Registry.ClassesRoot.OpenSubKey("tencent", false);
                    if (regTencent != null)
                    {
                        var path = regTencent.GetValue("URL Protocol");
                        if (path is string && !File.Exists(path as string))
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Property names are used as the JSON keys of the reply.
        /// </summary>
        class QQR
        {
            public int r { get; set; }
            public QQr2 data { get; set; }
        }

        class QQr2
        {
            public string sign { get; set; }
            public string message { get; set; }
            public string rkey { get; set; }
            public string sigT { get; set; }
            public string clkID { get; set; }
        }
    }
}
