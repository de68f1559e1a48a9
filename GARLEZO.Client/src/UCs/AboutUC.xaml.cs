/*
 * Fills an about panel with facts about the entry assembly, the OS version and the supported
 * software list, and offers two log actions. Clicking the executable name asks first, then opens a
 * Logs folder under each temp directory. The packing action asks for a day range and a target
 * file, packs the logs and opens the folder that holds the result.
 */
using SolreRa.Shared.Models;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Services.Extends;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Client.Views.UCs
{
    /// <summary>
    /// AboutUC.xaml 的交互逻辑
    /// </summary>
    public partial class AboutUC : UserControl
    {
        public AboutUC()
        {
            InitializeComponent();
            Loaded += AboutUC_Loaded;
        }

        private void AboutUC_Loaded(object sender, RoutedEventArgs e)
        {
            var info = Assembly.GetEntryAssembly().GetName();
            //編譯專案日期
            DateTime dt = new DateTime(2000, 1, 1).AddDays(info.Version.Build).AddSeconds(info.Version.Revision * 2);
            txtExecFile.Content = info.Name;
            txtExecVersion.Content = Application.Current.GetShowVersion();
            txtNetVersion.Content = ".NETFramework,Version=v4.5.2";
            txtBuild.Content = dt.ToString("yyyy-MM-dd HH:mm");
            txtCompany.Content = "示例公司";
            txtOS.Content = Environment.OSVersion.Version.ToString();

            // Only the Max client type narrows the list to one program; any other value shows all
            // three.
            var clientType = Application.Current.GetApp().GetClientType();
            if (clientType == GARLEZO.Basic.Services.App.ClientTypeEn.Max)
            {
                txtSoftList.Content = "3dsMax";
                txtVersionLog.Content = "";
            }
            else
            {
                txtSoftList.Content = "3dsMax; Cinema 4d; Maya";
                txtVersionLog.Content = "";
            }
        }

        private void FeedbackBtn_Click(object sender, RoutedEventArgs e)
        {
            Basic.Services.Shell.WebSiteStart.Start("http://help.example/operate-guide.html", Basic.Services.Languages.LanguageS.GetConstText("LeftMenuGroup.OperateGuide"), true, false);

        }

        private void ExecFile_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The Yes handler splits TEMP and TMP on ';' and opens the GARLEZO.Client\Logs
            // subfolder of each directory found. Distinct keeps a directory named in both
            // variables from being opened twice.
            MsgBoxEx.ShowMsg(this, "是打开日志文件夹？", null, new List<Basic.Models.ShowMsg.MsgHandler>
            {
                new Basic.Models.ShowMsg.MsgHandler("是", ()=>
                {
                    var tmp = Environment.GetEnvironmentVariable("TMP");
                    var tempDirs = Environment.GetEnvironmentVariable("TEMP").Split(new []{';'},StringSplitOptions.RemoveEmptyEntries);
                    var tmpDirs = tmp.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    var allDirs = new List<string>(tempDirs);
                    allDirs.AddRange(tmpDirs);

                    var distinctDirs = allDirs.Distinct().ToList();
                    foreach (var item in distinctDirs)
                    {
                        Basic.Services.Shell.ExplorerEx.OpenDir(System.IO.Path.Combine(item, "GARLEZO.Client", "Logs"));
                    }
                }),
                new Basic.Models.ShowMsg.MsgHandler("否"),
            });
        }

        /// <summary>
        /// offset is the day count handed to the packer and also ends the suggested name, so 3
        /// gives "&lt;entry name&gt;_&lt;yyyyMMdd&gt;_3.klogpkg". Leaving the dialog without OK
        /// returns before anything is packed.
        /// </summary>
        static void PacketLogs(int offset)
        {
            var sfd = new SaveFileDialog
            {
                Filter = $"日志包|*.klogpkg",
                FileName = $"{Assembly.GetEntryAssembly().GetName().Name}_{DateTime.Now.ToString("yyyyMMdd")}_{offset}"
            };
            if (sfd.ShowDialog() != true) return;
            LoggerPacket.Packet(LogConfigModel.Default.LogPath, LogConfigModel.Default.LogName, offset, sfd.FileName);
            MsgBoxEx.ShowMsg(1, "完成");
            // Opens the folder holding the new package and passes the file path along with it.
            Basic.Services.Shell.ExplorerEx.OpenDir(System.IO.Path.GetDirectoryName(sfd.FileName), sfd.FileName);
        }

        private void LogPacket_Click(object sender, MouseButtonEventArgs e)
        {
            DoLogPacket();
        }

        public static void DoLogPacket()
        {
            // days is read as soon as ShowMsg returns, so packing follows only if one of the three
            // day buttons has set it by then. Cancel has no action and leaves it null.
            int? days = null;
            MsgBoxEx.ShowMsg(1, "是否打包日志？", null, new List<Basic.Models.ShowMsg.MsgHandler>
            {
                new Basic.Models.ShowMsg.MsgHandler("今日", ()=>{
                    days = 1;
                } ),
                new Basic.Models.ShowMsg.MsgHandler("三天内", ()=>{
                    days= 3;
                } ),
                new Basic.Models.ShowMsg.MsgHandler("十天内", ()=>{
                    days=10;
                } ),
                new Basic.Models.ShowMsg.MsgHandler("取消" ),
            });
            if (days == null) return;
            PacketLogs(days.Value);
        }
    }
}
