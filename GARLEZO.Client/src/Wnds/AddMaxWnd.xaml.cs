/*
 * Lets the user pick the main executable of a supported 3D application and turns it into a
 * SoftConfig that callers read from Config after the dialog closes. The allowed executables depend
 * on the client type: MAX clients may pick 3ds Max, Maya or Cinema 4D, and other clients may pick
 * only 3ds Max. The OK button is enabled only after a file has been chosen, so Config is always
 * filled in before DialogResult becomes true.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Client.Models.Plugins;
using GARLEZO.Renders.Services.Extends;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.Wnds
{
    /// <summary>
    /// AddMaxWnd.xaml 的交互逻辑
    /// </summary>
    public partial class AddMaxWnd : Window
    {
        /// <summary>
        /// Stays null until SoftBtn_Click succeeds; afterwards it holds the product id, install
        /// path, software type and, for 3ds Max, a display name.
        /// </summary>
        public SoftConfig Config { get; private set; }
        public AddMaxWnd()
        {
            InitializeComponent();
            Loaded += AddMaxWnd_Loaded;
        }

        private void AddMaxWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // Clients other than MAX get a different hint text, matching the narrower file filter
            // used in SoftBtn_Click.
            if (Application.Current.GetApp().GetClientType() != GARLEZO.Basic.Models.ClientType.MAX)
            {
                tips.Text = LanguageS.GetConstText("AddSoft.TipP");
            }
        }


        private void SoftBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            if (Application.Current.GetApp().GetClientType() == GARLEZO.Basic.Models.ClientType.MAX)
            {
                open.Filter = "Max主文件|3dsmax.exe|Maya主文件|maya.exe|所有支持程序|3dsmax.exe;maya.exe;CINEMA 4D.exe";
            }
            else
            {
                open.Filter = "Max主文件|3dsmax.exe";
            }
            if (open.ShowDialog().GetValueOrDefault())
            {
                var versionInfo = FileVersionInfo.GetVersionInfo(open.FileName);
                // Id starts as the major part of the file's ProductVersion, and Path starts as the
                // folder of the chosen executable, which is also shown in txtDir. Version.Parse
                // throws if ProductVersion is not a version string.
                Config = new SoftConfig() { Id = Version.Parse(versionInfo.ProductVersion).Major, Path = txtDir.Text = Path.GetDirectoryName(open.FileName) };
                switch (Path.GetFileName(open.FileName).ToLower())
                {
                    case "3dsmax.exe":
                        Config.SoftType = SoftType.Max;
                        // The display year is derived from the major version, e.g. major 24 gives
                        // Id 24 and the name "Autodesk 3ds Max 2022".
                        Config.Name = "Autodesk 3ds Max 20" + (Config.Id - 2).ToString();
                        break;
                    case "maya.exe":
                        // Maya's Path is moved up one folder from the executable's folder, and its
                        // Id is offset by 2000. Maya and Cinema 4D get no Name.
                        Config.Path = Path.GetDirectoryName(Config.Path);
                        Config.Id = Config.Id + 2000;
                        Config.SoftType = SoftType.Maya;
                        break;
                    case "cinema 4d.exe":
                        Config.SoftType = SoftType.C4D;
                        break;
                }
                btnOK.IsEnabled = true;
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = true;
        }
    }
}
