using GARLEZO.Basic.Services.Third;
using GARLEZO.Renders.Models.Optionals;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Views;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace GARLEZO.Renders.Services.Extends
{
    /// <summary>
    /// The running client as IRenderApp, and what the screens share through it.
    /// </summary>
    public static class IRenderAppEx
    {
        /// <summary>
        /// Column and window layout of the screens, loaded and kept by the client.
        /// </summary>
        public static UIConfigs UIConfigs { get; set; } = new UIConfigs()
        {
            ListViewModels = new List<ListViewModel>(),
            MainWndModel = new MainWndModel() { Left = double.NaN, Top = double.NaN, Height = double.NaN, Width = double.NaN },
        };

        public static IRenderApp GetApp(this Application app)
        {
            return app as IRenderApp;
        }

        public static Window GetCurrentMainWindow()
        {
            return Application.Current?.MainWindow;
        }

        /// <summary>
        /// Tray menu item "高级设置": opens the advanced settings window.
        /// </summary>
        public static void HighOptionalMI_Click(object sender, RoutedEventArgs e)
        {
            HighOptionalWnd.ShowMe();
        }

        /// <summary>
        /// False for a company sub-account whose main account has no balance left for this client.
        /// </summary>
        public static bool BalanceCheck_CompanySubUserCheckMain(Application app)
        {
            var rapp = app.GetApp();
            var user = rapp?.CurrentUser;
            if (user == null || user.Type != UserType.CompanySub || user.Parent == null)
            {
                return true;
            }
            return rapp.GetClientType() == 0 ? user.Parent.BalanceVideoSufficient : user.Parent.BalancePictureSufficient;
        }

        /// <summary>
        /// Name and identity of this machine; the identity is kept as the app's MachineKey.
        /// </summary>
        public static Task<LocalMachineInfo> GetMachineInfoAsync(this Application app)
        {
            var iapp = app.GetApp();
            return Task.Run(() =>
            {
                var key = iapp?.MachineKey;
                if (string.IsNullOrEmpty(key))
                {
                    var macs = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(m => m.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Select(m => m.GetPhysicalAddress().ToString())
                        .Where(m => !string.IsNullOrEmpty(m))
                        .OrderBy(m => m);
                    key = MD5Hash.Hash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + string.Join(",", macs)));
                    if (iapp != null)
                    {
                        iapp.MachineKey = key;
                    }
                }
                return new LocalMachineInfo()
                {
                    Key = key,
                    Name = Environment.MachineName,
                    OsVersion = Environment.OSVersion.VersionString,
                };
            });
        }
    }
}
