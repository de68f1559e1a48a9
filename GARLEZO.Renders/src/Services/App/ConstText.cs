/*
 * Holds fixed names and the server address settings for the render app. DefaultAliyunHost works
 * out the API base URL on first read, from the sandbox flag of the current WPF application or from
 * ApiBasic.SettingHost when that is set, and caches the result in Host and UseSSL. The same
 * sandbox flag adds a suffix to the transfer and zipping folder names. InitHostMap fills
 * ApiBasic.HostMap with pairs that map name-based base URLs to address-based ones.
 */
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using System.Windows;

namespace GARLEZO.Renders.Services.App
{
    public class ConstText
    {

        /// <summary>
        /// Chooses the scheme that DefaultAliyunHost returns; it starts true and is overwritten
        /// from the scheme of ApiBasic.SettingHost when that setting is used.
        /// </summary>
        public static bool UseSSL = true;


        public const string Folder_AddTaskDirName = "AddTask";
        public const string constFolder_ZippingTaskDirName = "ZippingTask";
        public const string Folder_UploadTaskDirName = "UploadTask";
        public const string Folder_DownloadTaskDirName = "DownloadTask";
        public const string constFolder_TransferDirName = "transfers";

        public const string ErrorMustSenderFileName = "errormustsender.txt";

        /// <summary>
        /// Filled on the first read of DefaultAliyunHost; while it is non-null that getter does not
        /// recompute it, so setting it back to null forces a new lookup.
        /// </summary>
        public static string Host
        {
            get;
            internal set;
        }


        public const string KxHost = "content.example";
        public const string KxSandbox = "sandbox2";

        public const string KxHostIP = "203.0.113.10";
        public const string KxSandboxIP = "203.0.113.11";

        public const string KxSandboxPort = "";

        /// <summary>
        /// Registers four entries in ApiBasic.HostMap: for the main host and the sandbox host, and
        /// for each scheme, the name-based base URL maps to the address-based one.
        /// </summary>
        public static void InitHostMap()
        {
            ApiBasic.HostMap.Add("https://content.example/", "https://203.0.113.10/");
            ApiBasic.HostMap.Add("http://content.example/", "http://203.0.113.10/");

            ApiBasic.HostMap.Add("https://sandbox2.content.example/", "https://203.0.113.11/");
            ApiBasic.HostMap.Add("http://sandbox2.content.example/", "http://203.0.113.11/");
        }




        private static string HostPort
        {
            get
            {
                if (!Extends.IRenderAppEx.GetApp(Application.Current).IsSandBox)
                {
                    return "";
                }
                if (UseSSL == false)
                {
                    return "";
                }
                return "";
            }
        }


        public static string DefaultAliyunHost
        {
            get
            {
                if (Host == null)
                {
                    Host = Extends.IRenderAppEx.GetApp(Application.Current).IsSandBox ? KxSandbox + ".content.example" : KxHost;
                    // The setting GARLEZO_API_HOST (an address such as http://127.0.0.1:5080/), when set, takes the place of that host.
                    if (ApiBasic.SettingHost != null)
                    {
                        var service = new System.Uri(ApiBasic.SettingHost);
                        UseSSL = service.Scheme == "https";
                        Host = service.Authority;
                    }
                }
                return (UseSSL ? "https" : "http") + "://" + Host + HostPort + "/";
            }
        }
        public static string Folder_TransferDirName
        {
            get
            {
                // In sandbox mode this gives transfers_s instead of transfers.
                return constFolder_TransferDirName + (Extends.IRenderAppEx.GetApp(Application.Current).IsSandBox ? "_s" : "");
            }
        }

        public static string Folder_ZippingTaskDirName
        {
            get
            {
                return constFolder_ZippingTaskDirName+ (Extends.IRenderAppEx.GetApp(Application.Current).IsSandBox ? "_s" : "");
            }
        }
    }
}
