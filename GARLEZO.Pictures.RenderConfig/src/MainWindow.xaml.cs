using GARLEZO.Basic.Services.Extends;
using GARLEZO.Render.Shared.Models;
using GARLEZO.RenderConfig.Commons;
using GrossCalcerShared;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace GARLEZO.Pictures.RenderConfig
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// The submit-settings window: shows the scene the plugin sends in "basics", lets the user
    /// pick and edit cameras, size and night mode, and sends the choices to the plugin ("submit").
    /// </summary>
    public partial class MainWindow : Window
    {
        public static string ConfigFolderPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "kx.client", "renderconfig");
        public static string ConfigFilePath { get; } = Path.Combine(ConfigFolderPath, "config.json");

        /// <summary>
        /// The choices last submitted (SceneInfo.ToSubmitTree), kept by SaveLastConfig and put
        /// back when the same scene file is opened again.
        /// </summary>
        public static string LastConfigFilePath { get; } = Path.Combine(ConfigFolderPath, "last.json");

        public static RenderConfigModel CurrentConfig { get; set; } = RenderConfigModel.Load(ConfigFilePath);

        private SceneInfo scene;
        private CacheTree submitted;
        private bool initvalue;

        public MainWindow()
        {
            InitializeComponent();
            cbNight.IsChecked = CurrentConfig.IsNightMode;
            // The price tiers are only known once GrossCalcer.defGrossList is set.
            btnPriceTable.IsEnabled = GrossCalcer.defGrossList != null;
            ChangeStatusShow("获取场景信息", true);
        }

        public void UpdateShowInfo(ICacheTree tree)
        {
            scene = SceneInfo.Read(tree);
            var selected = scene.Restore(CacheTree.LoadCacheFromJson(LastConfigFilePath));

            txtSoft.Text = scene.Soft;
            txtPlugin.Text = scene.PluginShow + " " + scene.PluginVersion;
            txtFile.Text = scene.MaxFilePath;

            initvalue = true;
            txtWidth.MaxValue = scene.MaxWidth > 0 ? scene.MaxWidth : (double?)null;
            txtHeight.MaxValue = scene.MaxHeight > 0 ? scene.MaxHeight : (double?)null;
            txtWidth.ChangeValue(scene.Width);
            txtHeight.ChangeValue(scene.Height);
            initvalue = false;

            camMgr.MainWidth = (int)txtWidth.Value;
            camMgr.MainHeight = (int)txtHeight.Value;
            camMgr.RenderCate = scene.RenderCate;
            camMgr.MaxSelectedCount = scene.Cameras.Count;
            camMgr.InitCamList(scene.Cameras, selected);
            RefreshGross();

            HandleProgressBar(false);
            ChangeStatusShow("");
        }

        /// <summary>
        /// showProgress also shows the progress cover, which HandleProgressBar(false) takes away.
        /// </summary>
        public void ChangeStatusShow(string status, bool showProgress = false)
        {
            txtStatus.Text = status;
            loading.ChangeLoadingText(status);
            if (showProgress)
                HandleProgressBar(true);
        }

        /// <summary>
        /// While the progress cover shows, the settings cannot be changed.
        /// </summary>
        public void HandleProgressBar(bool show)
        {
            gridLoading.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            gridMain.IsEnabled = !show;
        }

        /// <summary>
        /// Keeps the choices of this submission for the next time the scene is opened.
        /// </summary>
        public void SaveLastConfig()
        {
            if (submitted != null && Directory.Exists(ConfigFolderPath))
                submitted.SaveCacheToJson(LastConfigFilePath);
        }

        public void DoException(string text)
        {
            Logger.Error.LogFastV("render config:", text);
            HandleProgressBar(false);
            MsgBoxEx.ShowMsg(this, text, "异常");
        }

        /// <summary>
        /// Back to the empty window, until the plugin sends the scene again.
        /// </summary>
        public void ResetToDefault()
        {
            scene = null;
            submitted = null;
            txtSoft.Text = txtPlugin.Text = txtFile.Text = "";
            camMgr.InitCamList(new Dictionary<string, CamVM>(), new List<string>());
            RefreshGross();
            HandleProgressBar(false);
            ChangeStatusShow("");
        }

        /// <summary>
        /// Night mode is priced by pixels: the cost column and the total show while it is ticked.
        /// </summary>
        private void RefreshGross()
        {
            bool show = cbNight.IsChecked == true && GrossCalcer.defGrossList != null;
            camMgr.GrossVisible(show);
            txtGross.Text = show ? camMgr.GetSelectedCamList().Sum(m => m.Gross).GrossToFloatMoneyText() : "-";
        }

        private void txtSize_ValueChanged(object sender, EventArgs e)
        {
            if (initvalue || scene == null)
                return;
            camMgr.MainWidth = (int)txtWidth.Value;
            camMgr.MainHeight = (int)txtHeight.Value;
            RefreshGross();
        }

        private void camMgr_CamDoModify(object sender, List<CamVM> e)
        {
            var wnd = new CamModifyWnd
            {
                Owner = this,
                ResWidth = txtWidth.Value,
                ResHeight = txtHeight.Value,
                CamList = e,
            };
            wnd.ShowDialog();
            RefreshGross();
        }

        private void camMgr_SelecteChanged(object sender, EventArgs e)
        {
            RefreshGross();
        }

        private void cbNight_Click(object sender, RoutedEventArgs e)
        {
            if (cbNight.IsChecked == true && CurrentConfig.NightTip)
            {
                var tip = new NightTipWnd { Owner = this };
                tip.ShowDialog();
                CurrentConfig.NightTip = tip.NextTip;
            }
            RefreshGross();
        }

        private void PriceTableBtn_Click(object sender, RoutedEventArgs e)
        {
            new NightPixelCalerWnd { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The plugin checks and submits the scene, reporting with status texts and messages
        /// until "submitEnd".
        /// </summary>
        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            if (scene == null)
                return;
            var selected = camMgr.GetSelectedCamList();
            if (selected.Count == 0)
            {
                MsgBoxEx.ShowMsg(this, "未选择相机");
                return;
            }
            CurrentConfig.IsNightMode = cbNight.IsChecked == true;
            submitted = scene.ToSubmitTree((int)txtWidth.Value, (int)txtHeight.Value, CurrentConfig.IsNightMode, selected);
            ChangeStatusShow("正在提交", true);
            RenderPipe.Current.Send("submit", submitted);
        }
    }
}
