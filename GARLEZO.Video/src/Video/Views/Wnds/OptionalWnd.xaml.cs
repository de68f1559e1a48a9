/*
 * Lets the user edit video client settings on a copy taken from Optional<VideoOptional>.Current,
 * manage render plugins and see newer client versions. Loading fills the controls from the copy,
 * starts a background plugin list refresh and starts an upgrade query whose callback fills the
 * version panel. Saving copies every control value back into the copy, pushes the line and 7-Zip
 * thread count to static services, then calls SaveToCurrent. The copy is only written back by the
 * save handler. Ctrl-clicks reveal hidden transfer and 7-Zip controls.
 */
using GARLEZO.Basic;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Client.Services.Shell;
using GARLEZO.Client.Views;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Services;
using GARLEZO.Renders.Services.ListViewHandlers;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Video.Lib.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Video.Views.Wnds
{
    /// <summary>
    /// OptionalWnd.xaml 的交互逻辑
    /// </summary>
    public partial class OptionalWnd : Window
    {
        /// <summary>
        /// 拷贝出来的配置，设置之后需要保存
        /// </summary>
        private VideoOptional CurrentObject;

        /// <summary>
        /// Local version read on load; the upgrade callback compares server versions against it. It
        /// is set before the upgrade request starts, so the callback never sees it unset.
        /// </summary>
        private Version CurrentVersion;

        public OptionalWnd()
        {
            // Set before InitializeComponent and before any PluginMgr call in this window, so
            // plugin listing and installing run with the "Video" type.
            PluginMgr.Type = "Video";
            InitializeComponent();
            this.Loaded += OptionalWnd_Loaded;
        }

        private void OptionalWnd_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化线程数
            comThreadCount.Items.Add(new ComboBoxItem() { Content = "默认" });
            // Item 0 is the default and item i means i threads, so SelectedIndex equals the stored
            // SevenZipThread value. With 8 processors the items are 默认, 1 … 7.
            for (int i = 0; i < Environment.ProcessorCount - 1; i++)
            {
                comThreadCount.Items.Add(new ComboBoxItem() { Content = (i + 1).ToString() });
            }

            //获取该对象的拷贝
            CurrentObject = Optional<VideoOptional>.Current.CopyEditObject();

            //同步属性
            txtDir.Text = CurrentObject.NormalOptionalItem.DownloadDir;
            txtZipCache.Text = CurrentObject.NormalOptionalItem.ZipCacheDir;
            cbAutoComplate.IsChecked = CurrentObject.NormalOptionalItem.IsAutoDownload;
            cbRenderComplate.IsChecked = CurrentObject.NormalOptionalItem.IsRenderComplatedDoNotify;
            cbDownloadComplate.IsChecked = CurrentObject.NormalOptionalItem.IsDownloadComplatedDoNotify;
            // Line is stored as an index into comLine's items, and the save handler reads it back
            // the same way.
            comLine.SelectedIndex = CurrentObject.NormalOptionalItem.Line;
            //显示格式化版本号
            txtCurrentVersion.Content = Application.Current.GetShowVersion();
            CurrentVersion = Application.Current.GetLocalVersion();

            //判断是否支持zip7
            check7Zip.IsChecked = CurrentObject.NormalOptionalItem.Used7Zip ?? true;

            // The remaining controls are plain index or bool mirrors of the copy and are read back
            // one for one on save.
            cbRechangeName.IsChecked = CurrentObject.NormalOptionalItem.IsRechangeName;

            //初始化线程数
            comThreadCount.SelectedIndex = CurrentObject.NormalOptionalItem.SevenZipThread;
            // Both transfer settings are stored as combo indexes, like Line.
            comTransferCate.SelectedIndex = CurrentObject.NormalOptionalItem.TransferCate;
            comTransferOrder.SelectedIndex = CurrentObject.NormalOptionalItem.TransferOrderCate;

            //初始化列表选项
            ListViewColumnDef.RegisterListViewColumns(versionListView);

            //初始化服务器线路自动选择
            cItemAuto.Content = string.Format(LanguageS.GetConstText("Optional.Line_AutoFormat"), IPServer.AutoLineCate);

            // RefreshList is async void, so this returns at once and the plugin list loads while
            // the upgrade query runs.
            RefreshList();

            // Complated is subscribed before Start so a fast reply is not missed.
            GetUpgradeItem getUpgradeItem = new GetUpgradeItem(UpgradeService.ClientCategory);
            getUpgradeItem.Complated += GetUpgradeItem_Complated;
            getUpgradeItem.Start();
        }

        private void GetUpgradeItem_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.ApiResultBasic<List<UpgradeModel>>> e)
        {
            // The callback may arrive off the UI thread, and every step below touches controls, so
            // all of it runs through the dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                // Sorts newest first; both FirstOrDefault and the early break in the loop below
                // rely on this order.
                e.ResultData.Data.Sort((l, r) =>
                {
                    return r.Version.CompareTo(l.Version);
                });

                var target = e.ResultData.Data.FirstOrDefault();
                // An empty server list leaves the panel and upgrade button as they were.
                if (target == null)
                {
                    //无结果不显示
                    return;
                }

                // For example, local 1.2.0 against newest 1.3.0 enables the button and shows the
                // newest entry's details.
                if (CurrentVersion < target.Version)
                {
                    //显示升级按钮
                    btnUpgrade.IsEnabled = true;

                    txtVersion.Content = target.Version;
                    txtLog.Content = target.Log;
                    txtLog.ToolTip = target.Log;
                    txtSize.Content = target.Size;
                    txtSoft.Content = "3DMax Maya";
                    txtOS.Content = "Win7及以上";

                    //找出所有大于当前的版本
                    List<UpgradeModel> datas = new List<UpgradeModel>();
                    // Sorted 1.4, 1.3, 1.2, 1.1 with local 1.2 gives 1.4 and 1.3; the loop stops
                    // at 1.2 because every later entry is older.
                    foreach (var model in e.ResultData.Data)
                    {
                        if (model.Version <= CurrentVersion)
                        {
                            break;
                        }
                        datas.Add(model);
                    }

                    versionListView.ItemsSource = datas;
                }
            });
        }

        private void SelectFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            string path = OpenFolderDlg.OpenDialog();

            // Null means the dialog was cancelled, and the text box keeps its value.
            if (path == null) return;

            // Paths over 50 characters ask the user to keep the path or choose again. Choosing
            // again waits 300 ms, then reopens this handler with null arguments, which it never
            // reads.
            if (path.Length > 50)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("Optional.DownloadDirTooLong"), null, new List<MsgHandler>()
                    {
                        new MsgHandler(LanguageS.GetConstText("Optional.Used"), ()=>{
                            txtDir.Text = path;
                        }),
                        new MsgHandler(LanguageS.GetConstText("Optional.Relookup"), async ()=>{
                            await Task.Delay(300);
                            SelectFolderBtn_Click(null, null);
                        })
                    });
                // Returns so the long path is only applied if the user picks "Optional.Used".
                return;
            }

            txtDir.Text = path;
        }

        private async void RefreshList()
        {
            List<RenderPluginVM> ListVM = new List<RenderPluginVM>();
            // Plugin enumeration runs on a worker thread; after the await, execution resumes on
            // the UI thread, so setting ItemsSource is allowed.
            await Task.Run(() =>
            {
                ListVM = PluginMgr.GetPluginVMList();
            });
            mainList.ItemsSource = ListVM;
            // The loading indicator is hidden only after the list is bound.
            loading.Hide();
        }

        private void InstallBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in a list row template, so its DataContext is that row's
            // RenderPluginVM.
            var button = sender as Button;
            var currentData = button.DataContext as RenderPluginVM;

            // Installs only this row's plugin id; on success the list is rebuilt to show the new
            // state.
            if (PluginMgr.InstallPlugin(new List<int> { currentData.Id }))
            {
                //安装成功
                MsgBoxEx.ShowMsg(this, "请重启对应主程序", LanguageS.GetConstText("PluginMgr.InstallSuccess"));
                RefreshList();
            }
            else
            {
                //安装失败
                MsgBoxEx.ShowMsg(this, "请重新安装客户端，会自动安装插件", LanguageS.GetConstText("PluginMgr.InstallFail"));
            }
        }

        private void AddSoftBtn_Click(object sender, RoutedEventArgs e)
        {
            var win = new AddMaxWnd()
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this
            };

            // ShowDialog returns true only when AddMaxWnd was confirmed, so win.Config is read
            // only then.
            if (win.ShowDialog() == true)
            {
                string error = string.Empty;
                // The user's software entry is turned into a RenderSoftConfig, with the numeric
                // SoftType cast to RenderSoftType.
                if (PluginMgr.InstallPluginForError(new RenderSoftConfig()
                {
                    SoftVersion = win.Config.Id,
                    Name = win.Config.Name,
                    Path = win.Config.Path,
                    SoftType = (RenderSoftType)win.Config.SoftType
                }, ref error))
                {
                    MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("PluginMgr.InstallSuccess"));
                    RefreshList();
                }
                else
                {
                    MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("PluginMgr.InstallFail"));
                }
            }
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            MsgBoxEx.ShowMsg(this, "安装新版本会立即重启", "",
                new List<MsgHandler>()
                {
                    new MsgHandler("重启",()=>{
                        // Stored upgrade info is cleared before restarting. The "暂不" handler has
                        // no action and just closes the box.
                        LocalStorage.UpgradeInfo=null;
                        Application.Current.RestartApp();
                    }),
                    new MsgHandler("暂不")});
        }

        private void SaveOptionalBtn_Click(object sender, RoutedEventArgs e)
        {
            //同步属性
            CurrentObject.NormalOptionalItem.DownloadDir = txtDir.Text;
            // IsChecked is a nullable bool, so "== true" stores false for both unchecked and
            // indeterminate.
            CurrentObject.NormalOptionalItem.IsAutoDownload = cbAutoComplate.IsChecked == true;
            CurrentObject.NormalOptionalItem.IsDownloadComplatedDoNotify = cbDownloadComplate.IsChecked == true;
            CurrentObject.NormalOptionalItem.IsRenderComplatedDoNotify = cbRenderComplate.IsChecked == true;
            CurrentObject.NormalOptionalItem.Line = comLine.SelectedIndex;
            CurrentObject.NormalOptionalItem.ZipCacheDir = txtZipCache.Text;
            CurrentObject.NormalOptionalItem.Used7Zip = check7Zip.IsChecked == true;
            CurrentObject.NormalOptionalItem.SevenZipThread = comThreadCount.SelectedIndex;

            CurrentObject.NormalOptionalItem.TransferCate = comTransferCate.SelectedIndex;
            CurrentObject.NormalOptionalItem.TransferOrderCate = comTransferOrder.SelectedIndex;

            CurrentObject.NormalOptionalItem.IsRechangeName = cbRechangeName.IsChecked == true;

            //改变线路分类
            CreateTaskService.LineCate = CurrentObject.NormalOptionalItem.Line;
            // This static is updated at once, along with CreateTaskService.LineCate above, so
            // later tasks use the new values without reloading settings.
            GARLEZO.Basic.Services.Zip.SeventZipExeFile.SevenZipThread = CurrentObject.NormalOptionalItem.SevenZipThread;

            // The edited copy becomes the current settings, and setting DialogResult closes the
            // dialog with a true result.
            CurrentObject.SaveToCurrent();
            DialogResult = true;
        }

        private void SelectFolderBtn2_Click(object sender, RoutedEventArgs e)
        {
            string path = OpenFolderDlg.OpenDialog();

            if (path == null) return;

            // Unlike the download folder, this path has no length check.
            txtZipCache.Text = path;
        }

        /// <summary>
        /// 使用CTR+鼠标左键进入隐藏选项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ThreadCount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left Ctrl key counts; once shown, the controls stay visible until the
            // window closes.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                //使用7Z的选项显现
                txtTTT.Opacity = 1;
                check7Zip.Visibility = Visibility.Visible;
                comThreadCount.Visibility = Visibility.Visible;
            }
        }

        private void DataCenter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)))
            {
                // Reveals the transfer combos, which were already filled from the copy on load.
                comTransferCate.Visibility = Visibility.Visible;
                comTransferOrder.Visibility = Visibility.Visible;
            }
        }
    }
}
