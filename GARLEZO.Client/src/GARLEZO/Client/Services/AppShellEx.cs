using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Models.Optionals;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.ListViewHandlers;
using GARLEZO.Client.Services.Shell;
using Newtonsoft.Json;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace GARLEZO.Client.Services
{
    /// <summary>
    /// The shell of a client application (video or picture): single instance, screen layout,
    /// download folder, tray icon and styles.
    /// </summary>
    public static class AppShellEx
    {
        private const string UIConfigsFileName = "uiconfigs.json";

        private static System.Windows.Forms.NotifyIcon notifyIcon;
        private static ContextMenu notifyMenu;
        private static ContextMenu notifyMenuNonLogin;
        private static ContextMenu notifyMenuCurrent;

        /// <summary>
        /// Takes the named mutex "Mutex-" + appKey + guid that marks the client as running (the
        /// uninstaller looks for it) and keeps it in IAppEx.SingletonMutex until ExitSingleton.
        /// False when another instance holds it; this one then keeps nothing.
        /// </summary>
        public static bool TakeSingleton(this Application app, string appKey, string guid)
        {
            var mutex = new Mutex(true, "Mutex-" + appKey + guid, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            IAppEx.SingletonMutex = mutex;
            return true;
        }

        /// <summary>
        /// The version of the running client.
        /// </summary>
        public static Version GetCurrentVersion(this Application app)
        {
            return app.GetLocalVersion();
        }

        /// <summary>
        /// Reads the saved layout of the screens (IRenderAppEx.UIConfigs) from LocalAppData and
        /// writes it back when the application exits.
        /// </summary>
        public static void InitUIConfigs(this Application app)
        {
            var file = Path.Combine(app.GetIApp().LocalAppData, UIConfigsFileName);
            // The system proxy choice: App.LoginComplated leaves this empty file while it is in use.
            GARLEZO.Basic.Services.WebApis.ApiBasic.UsedSystemProxy = File.Exists(Path.Combine(app.GetIApp().LocalAppData, "usedproxy"));
            try
            {
                if (File.Exists(file))
                {
                    var configs = app.JsonDeserialize<UIConfigs>(File.ReadAllText(file));
                    if (configs != null)
                    {
                        configs.ListViewModels = configs.ListViewModels ?? new List<ListViewModel>();
                        configs.MainWndModel = configs.MainWndModel ?? IRenderAppEx.UIConfigs.MainWndModel;
                        IRenderAppEx.UIConfigs = configs;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error.LogFastV("ui configs unreadable:", file, ex.Message);
            }
            app.Exit += (s, e) =>
            {
                try
                {
                    ListViewColumnDef.SaveListViewColumns();
                    File.WriteAllText(file, JsonConvert.SerializeObject(IRenderAppEx.UIConfigs));
                }
                catch (Exception ex)
                {
                    Logger.Error.LogFastV("ui configs not saved:", file, ex.Message);
                }
            };
        }

        /// <summary>
        /// Asks the user for the download folder. The suggestion, and the answer when the user
        /// chooses none, is folderName on the fixed drive with the most free space.
        /// </summary>
        public static string SelectCanDownloadPath(this Application app, string folderName)
        {
            var drive = DriveInfo.GetDrives().Where(m => m.IsReady && m.DriveType == DriveType.Fixed)
                .OrderByDescending(m => m.AvailableFreeSpace).FirstOrDefault();
            var suggested = Path.Combine(drive?.RootDirectory.FullName ?? Path.GetTempPath(), folderName);
            // A plain box: the client's styles, which MsgBox needs, may not be in place yet.
            MessageBox.Show("请选择下载目录，不选择将使用：" + suggested);
            var path = OpenFolderDlg.OpenDialog();
            return string.IsNullOrEmpty(path) ? suggested : path;
        }

        /// <summary>
        /// True when the folder exists or can be made, and a file can be written in it.
        /// </summary>
        public static bool CheckDownloadPath(this Application app, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(path);
                var test = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(test, "");
                File.Delete(test);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error.LogFastV("download dir unusable:", path, ex.Message);
                MessageBox.Show("下载目录无法使用：" + path);
                return false;
            }
        }

        /// <summary>
        /// Puts the client's icon into the notification area. A double click runs doubleClick, a
        /// click runs click (either may be null), a right click opens menu while a user is logged
        /// in and menuNonLogin otherwise (see ChangeNotifyIconRightMenuTo); both menus end with the
        /// item extraHeader (extraClick) when one is given. The icon goes away when the
        /// application exits.
        /// </summary>
        public static void CreateNotifyIcon(this Application app, ContextMenu menu, ContextMenu menuNonLogin, ICommand doubleClick, ICommand click,
            BitmapImage icon, string tooltip, RoutedEventHandler extraClick = null, string extraHeader = null)
        {
            if (extraClick != null)
            {
                foreach (var m in new[] { menu, menuNonLogin })
                {
                    var item = new MenuItem { Header = extraHeader };
                    item.Click += extraClick;
                    m.Items.Add(item);
                }
            }
            notifyMenu = menu;
            notifyMenuNonLogin = menuNonLogin;
            app.ChangeNotifyIconRightMenuTo();
            notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                // The tray tooltip holds at most 63 characters.
                Text = tooltip != null && tooltip.Length > 63 ? tooltip.Substring(0, 63) : tooltip,
            };
            using (var stream = Application.GetResourceStream(icon.UriSource).Stream)
            {
                notifyIcon.Icon = new System.Drawing.Icon(stream);
            }
            notifyIcon.MouseClick += (s, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    notifyMenuCurrent.Placement = PlacementMode.MousePoint;
                    notifyMenuCurrent.IsOpen = true;
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Left && click?.CanExecute(null) == true)
                {
                    click.Execute(null);
                }
            };
            notifyIcon.MouseDoubleClick += (s, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left && doubleClick?.CanExecute(null) == true)
                {
                    doubleClick.Execute(null);
                }
            };
            notifyIcon.Visible = true;
            app.Exit += (s, e) =>
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            };
        }

        /// <summary>
        /// Makes the tray menu the one of the login state (IApp.IsLoginned): menu or menuNonLogin
        /// of CreateNotifyIcon. An open menu of the other state closes.
        /// </summary>
        public static void ChangeNotifyIconRightMenuTo(this Application app)
        {
            var next = app.GetIApp().IsLoginned ? notifyMenu : notifyMenuNonLogin;
            if (notifyMenuCurrent != null && notifyMenuCurrent != next)
            {
                notifyMenuCurrent.IsOpen = false;
            }
            notifyMenuCurrent = next;
        }

        /// <summary>
        /// Shows the main window (restored when minimized) in front.
        /// </summary>
        public static void MainWndSetActive(this Application app)
        {
            var wnd = app.MainWindow;
            if (wnd == null)
            {
                return;
            }
            wnd.Show();
            if (wnd.WindowState == WindowState.Minimized)
            {
                wnd.WindowState = WindowState.Normal;
            }
            wnd.Activate();
            app.GetIApp().IsMainWndVisible = true;
        }

        /// <summary>
        /// Gives the application the client's theme: the brushes and styles of the shared screens
        /// (GARLEZO.Client's WindowStyles and ListViewStyles), which they look up as resources.
        /// </summary>
        public static void UsingThemeService(this Application app)
        {
            foreach (var name in new[] { "WindowStyles", "ListViewStyles" })
            {
                app.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/GARLEZO.Client;component/GARLEZO/Client/Styles/" + name + ".xaml")
                });
            }
        }
    }
}
