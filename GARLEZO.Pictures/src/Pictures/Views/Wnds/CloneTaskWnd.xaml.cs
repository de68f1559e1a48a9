/*
 * A WPF dialog that shows an existing render task's settings, lets the user adjust resolution,
 * cameras and renderer-specific options, and submits the result as a clone request. On Loaded it
 * copies TaskModel into the controls, shows only the option panel that matches RenderName, and
 * starts a server check that closes the dialog with false if that check errors. Size edits all
 * funnel through RefreshBaseInfo, which uses the initvalue flag so its own writes to the size
 * boxes do not re-trigger it. The save buttons build a CloneTaskModel from the selected cameras
 * and the panel fields, disable themselves, and send it. The completion and error callbacks return
 * to the UI thread through Dispatcher.Invoke.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.RenderConfig.Commons;
using GARLEZO.RenderConfig.Commons.Services;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Pictures.Views.Wnds
{
    public class PicFrameModel
    {
        public string FrameName { get; set; }
        public string RenderTime { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }

    /// <summary>
    /// CloneTaskWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CloneTaskWnd : Window
    {
        /// <summary>
        /// Must be assigned before the window loads, because the Loaded handler reads it without a
        /// null check.
        /// </summary>
        public ToCloneTaskInfoModel TaskModel { get; set; }

        /// <summary>
        /// When false, RefreshCompanyParams does nothing.
        /// </summary>
        private bool isLimitCompany;

        /// <summary>
        /// Passed by ref to CommonFunctions.OnSizeChanged, then pushed into camMgr.MainWidth and
        /// camMgr.MainHeight.
        /// </summary>
        int pheight;
        int pwidth;
        /// <summary>
        /// Handed to CamModifyWnd as the frame range; this class never changes them after their
        /// initial values of 0 and 100.
        /// </summary>
        int frameIndexBegin;
        int frameIndexEnd = 100;

        /// <summary>
        /// Re-entrancy guard: while true, RefreshBaseInfo returns at once, so programmatic writes
        /// to the size boxes do not start a nested recalculation.
        /// </summary>
        bool initvalue;
        public CloneTaskWnd()
        {
            InitializeComponent();

            // Setup waits for Loaded because a property such as TaskModel can only be assigned
            // after the constructor has returned.
            Loaded += CloneTaskWnd_Loaded;
        }

        async void CloneTaskWnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtRenderName.Text = TaskModel.RenderName;
            this.txtRenderVersion.Text = TaskModel.RenderVersion;
            this.txtSoftVersion.Text = TaskModel.SoftVersion;
            this.txtMode.Text = TaskModel.ModeName;

            // Setting the flag keeps the ValueChanged handlers from recalculating sizes while
            // width and height are filled one at a time.
            initvalue = true;
            this.txtHeight.ChangeValue(TaskModel.RenderHeight);
            this.txtWidth.ChangeValue(TaskModel.RenderWidth);
            initvalue = false;

            // Cameras are keyed by Name, so when two cameras share a name the later one replaces
            // the earlier one.
            Dictionary<string, CamVM> camContainer = new Dictionary<string, CamVM>();
            foreach (var item in TaskModel.CameraList)
            {
                camContainer[item.Name] = new CamVM
                {
                    Name = item.Name,
                    IsChangedResolution = false,
                    IsFull = item.Panorama ? "是" : "否",
                    Resolution = new Size(item.Width, item.Height)
                };
            }
            this.camMgr.InitCamList(camContainer, new List<string>());

            // Each case hides the panels of the other renderers. A RenderName that matches no case
            // leaves every panel visible and unfilled.
            switch (TaskModel.RenderName)
            {
                case "VRay":
                    vrLastest.Visibility = Visibility.Visible;
                    opCR.Visibility = Visibility.Collapsed;
                    opFS.Visibility = Visibility.Collapsed;
                    FillPsds(vrPSD, vrNoFrames, vrPSD_B);
                    break;
                case "Corona":
                    opFS.Visibility = Visibility.Collapsed;
                    opVR.Visibility = Visibility.Collapsed;

                    crpasslimit.Text = TaskModel.PassLimit;
                    this.crtimelimit.Text = TaskModel.TimeLimit;
                    this.crnoiselimit.Text = TaskModel.NoiseLimit;
                    this.crradiu.Text = TaskModel.Radiu;
                    this.crao.IsChecked = TaskModel.AoChannel;
                    this.crcolor.IsChecked = TaskModel.ColorChannel;
                    this.crmtl.IsChecked = TaskModel.MtlChannel;
                    this.crdelete.IsChecked = TaskModel.DeleteOtherChannel;
                    FillPsds(this.crPSD, this.crNoFrames, crPSD_B);
                    break;

                // FStorm also hides the second submit button and its grid, and stretches
                // btnSaveAndCommit across both columns, so the sample-creating submit is
                // unavailable.
                case "FStorm Render":
                    opVR.Visibility = Visibility.Collapsed;
                    opCR.Visibility = Visibility.Collapsed;
                    this.fsao.IsChecked = TaskModel.AoChannel;
                    this.fscolor.IsChecked = TaskModel.ColorChannel;
                    this.fsdelete.IsChecked = TaskModel.DeleteOtherChannel;
                    fsradiu.Text = TaskModel.Radiu;
                    fspasslimit.Text = TaskModel.PassLimit;
                    fsnoisethreshold.Text = TaskModel.NoiseLimit;
                    FillPsds(this.fsPSD, this.fsNoFrames, this.fsPSD_B);
                    this.btnSaveAndCommit2.Visibility = Visibility.Collapsed;
                    this.gridMiniFree.Visibility = Visibility.Collapsed;
                    Grid.SetColumn(this.btnSaveAndCommit, 0);
                    Grid.SetColumnSpan(btnSaveAndCommit, 2);
                    break;
            }

            // Only Errored is subscribed, so a successful check changes nothing and the dialog
            // stays open.
            var checkItem = new CheckTaskExistItem
            {
                DataCenter = TaskModel.DataCenter,
                SendData = new IdModel { Id = TaskModel.Id }
            };
            checkItem.Errored += CheckTaskExistItem_Errored;
            checkItem.Start();
        }

        private void CheckTaskExistItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // Dispatcher.Invoke moves the handler onto the UI thread. Setting DialogResult closes
            // a window that was opened with ShowDialog.
            this.Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, "文件异常，任务克隆无法执行。若您需要继续渲染，请重新提交该任务。");
                this.DialogResult = false;
            });
        }

        /// <summary>
        /// The two checkboxes are set only when CompsitePsd is true; otherwise they keep their XAML
        /// state. A PsdBit of 8 selects index 0, and any other value (16, 0, …) selects index 1,
        /// which mirrors FillProperties.
        /// </summary>
        void FillPsds(CheckBox psd, CheckBox noFrames, ComboBox psd_b)
        {
            if (TaskModel.CompsitePsd)
            {
                psd.IsChecked = TaskModel.CompsitePsd;
                noFrames.IsChecked = TaskModel.NoFrames;
            }

            if (TaskModel.PsdBit == 8)
                psd_b.SelectedIndex = 0;
            else
                psd_b.SelectedIndex = 1;
        }

        private void cbProcLock_Click(object sender, RoutedEventArgs e)
        {
            RefreshBaseInfo(this.txtImagePro);
        }

        private void txtImagePro_TextChanged(object sender, EventArgs e)
        {
            RefreshBaseInfo(this.txtImagePro);
        }

        /// <summary>
        /// Allows digits, the arrow keys Left and Right, Delete, Backspace, and a period only if
        /// the text has none yet. For example, with "1.5" a second period is swallowed. Every other
        /// key, including Tab and minus, is marked handled and never reaches the box.
        /// </summary>
        void Double_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            bool hasPeriod = false;
            if (textBox.Text.Contains("."))
            {
                hasPeriod = true;
            }
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
               || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Delete || e.Key == Key.Back
               || (!hasPeriod && e.Key == Key.OemPeriod))
                return;
            e.Handled = true;
        }

        /// <summary>
        /// Clamps the text against the MinMaxValueModel in Tag. With Min 1 and Max 100, "250"
        /// becomes "100" and "0" becomes "1". Unparsable text such as "abc" becomes DefaultValue if
        /// it has one, otherwise "1". In-range values are left as typed. Boxes without that Tag are
        /// ignored.
        /// </summary>
        void MaxMinCheckFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt != null && txt.Tag is MinMaxValueModel minMax)
            {
                double value;
                if (double.TryParse(txt.Text, out value))
                {
                    if (value > minMax.MaxValue)
                    {
                        txt.Text = minMax.MaxValue.ToString();
                    }
                    else if (value < minMax.MinValue)
                    {
                        txt.Text = minMax.MinValue.ToString();
                    }
                }
                else
                {
                    if (minMax.DefaultValue.HasValue)
                    {
                        txt.Text = minMax.DefaultValue.Value.ToString();
                    }
                    else
                    {
                        txt.Text = minMax.MinValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// The sender is cast to IntTextBox and passed to OnSizeChanged together with the lock
        /// state and all three boxes. The flag is raised during the call so its writes to the boxes
        /// do not re-enter here. The resulting pwidth and pheight are then given to camMgr before
        /// RecalcGross.
        /// </summary>
        void RefreshBaseInfo(object sender)
        {
            if (initvalue) return;

            var changedBox = sender as IntTextBox;
            this.initvalue = true;
            CommonFunctions.OnSizeChanged(changedBox, this.cbProcLock.IsChecked.GetValueOrDefault(), this.txtWidth, this.txtHeight, this.txtImagePro, ref this.pwidth, ref this.pheight);
            this.camMgr.MainWidth = pwidth;
            this.camMgr.MainHeight = pheight;
            this.camMgr.RecalcGross();
            this.initvalue = false;
            // Runs after the guard is cleared, so it happens once per user edit.
            RefreshCompanyParams();
        }

        /// <summary>
        /// Opens a modal editor seeded with the current resolution and frame range. The cameras are
        /// added to the check list only when the editor returns true, but the parameters are
        /// refreshed either way.
        /// </summary>
        private void camMgr_CamDoModify(object sender, List<CamVM> e)
        {
            CamModifyWnd ecw = new CamModifyWnd();
            ecw.ResHeight = this.txtHeight.Value;
            ecw.ResWidth = this.txtWidth.Value;
            ecw.FrameIndexBegin = this.frameIndexBegin;
            ecw.FrameIndexEnd = this.frameIndexEnd;
            ecw.Owner = this;
            ecw.CamList = e;
            if (ecw.ShowDialog().GetValueOrDefault())
                this.camMgr.AddCheckList(e);
            RefreshCompanyParams();
        }

        private void camMgr_SelecteChanged(object sender, EventArgs e)
        {
            RefreshCompanyParams();
        }

        void RefreshCompanyParams()
        {
            if (isLimitCompany)
            {
                _ = this.camMgr.RenderCate;
            }
        }

        private void txtWidth_ValueChanged(object sender, EventArgs e)
        {
            RefreshBaseInfo(sender);
        }

        private void txtHeight_ValueChanged(object sender, EventArgs e)
        {
            RefreshBaseInfo(sender);
        }

        /// <summary>
        /// The Click handler for both submit buttons, which differ only by their Tag.
        /// </summary>
        void SaveAndCommitBtn_Click(object sender, RoutedEventArgs e)
        {
            var model = new CloneTaskModel();
            model.Id = TaskModel.Id;
            model.Cameras = new List<CloneCameraModel>();
            model.Properties = new Dictionary<string, string>();

            foreach (var item in camMgr.GetSelectedCamList())
            {
                var cam = new CloneCameraModel()
                {
                    Name = item.Name,
                    Note = item.Note
                };
                // A camera with its own resolution keeps it. Otherwise it takes the main size
                // truncated to int, for example 1920.0 and 1080.0 become "1920*1080".
                if (item.IsChangedResolution)
                {
                    cam.Size = $"{item.Resolution.Width}*{item.Resolution.Height}";
                }
                else
                {
                    cam.Size = $"{(int)txtWidth.Value}*{(int)txtHeight.Value}";
                }
                model.Cameras.Add(cam);
            }
            // This returns before the buttons are disabled, so the user can reselect cameras and
            // retry.
            if (model.Cameras.Count == 0)
            {
                MsgBoxEx.ShowMsg(this, "未选择相机");
                return;
            }
            // All property values are strings. Corona adds a time limit and a material channel
            // that FStorm lacks, and VRay adds only use_latest_vray on top of the PSD keys.
            switch (TaskModel.RenderName)
            {
                case "VRay":
                    model.Properties["use_latest_vray"] = this.vrLastest.IsChecked.GetValueOrDefault() ? "true" : "false";
                    FillProperties(model.Properties, vrNoFrames, vrPSD, vrPSD_B);
                    break;

                case "Corona":
                    FillProperties(model.Properties, crNoFrames, crPSD, crPSD_B);
                    model.Properties["_pass_limit"] = this.crpasslimit.Text;
                    model.Properties["_noise_level_limit"] = this.crnoiselimit.Text;
                    model.Properties["_time_limit"] = this.crtimelimit.Text;
                    model.Properties["aochannel_radiu"] = this.crradiu.Text;
                    model.Properties["colorchannel_enable"] = this.crcolor.IsChecked.GetValueOrDefault() ? "true" : "false";
                    model.Properties["delete_other_channel"] = crdelete.IsChecked.GetValueOrDefault() ? "true" : "false";
                    model.Properties["mtlchannel_enable"] = crmtl.IsChecked.GetValueOrDefault() ? "true" : "false";
                    model.Properties["aochannel_enable"] = crao.IsChecked.GetValueOrDefault() ? "true" : "false";
                    break;

                case "FStorm Render":
                    FillProperties(model.Properties, fsNoFrames, fsPSD, fsPSD_B);
                    model.Properties["_pass_limit"] = this.fspasslimit.Text;
                    model.Properties["_noise_level_limit"] = this.fsnoisethreshold.Text;
                    model.Properties["aochannel_radiu"] = this.fsradiu.Text;
                    model.Properties["colorchannel_enable"] = fscolor.IsChecked.GetValueOrDefault() ? "true" : "false";
                    model.Properties["delete_other_channel"] = fsdelete.IsChecked.GetValueOrDefault() ? "true" : "false";
                    model.Properties["aochannel_enable"] = fsao.IsChecked.GetValueOrDefault() ? "true" : "false";
                    break;
            }

            // Both buttons stay disabled while the request is pending. Only the error callback
            // re-enables them; success closes the dialog.
            btnSaveAndCommit.IsEnabled = false;
            btnSaveAndCommit2.IsEnabled = false;

            var buttonTag = (sender as Button).Tag;
            // A Tag equal to "mini" sends "1"; any other Tag, including null, sends "0".
            model.Properties["ShouldCreateSample"] = (buttonTag as string) == "mini" ? "1" : "0";

            var cloneItem = new CloneTaskItem
            {
                SendData = model
            };
            cloneItem.Errored += CloneTaskItem_Errored;
            cloneItem.Complated += CloneTaskItem_Complated;
            cloneItem.Start();
        }

        private void CloneTaskItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, "克隆任务失败");
                btnSaveAndCommit.IsEnabled = true;
                btnSaveAndCommit2.IsEnabled = true;
            });
        }

        private void CloneTaskItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                MsgBoxEx.ShowMsg(this, "创建成功");
                this.DialogResult = true;
            });
        }

        /// <summary>
        /// Writes the inverse of FillPsds: combo index 0 gives "8", any other index gives "16".
        /// </summary>
        void FillProperties(Dictionary<string, string> props, CheckBox noFrames, CheckBox psd, ComboBox psdB)
        {
            props["no_frames"] = noFrames.IsChecked.GetValueOrDefault() ? "true" : "false";
            props["use_compsitePSD"] = psd.IsChecked.GetValueOrDefault() ? "true" : "false";
            props["use_PSD_bit"] = psdB.SelectedIndex == 0 ? "8" : "16";
        }
    }

    /// <summary>
    /// Set as a TextBox Tag for MaxMinCheckFocus. A null DefaultValue makes unparsable input fall
    /// back to MinValue.
    /// </summary>
    public class MinMaxValueModel
    {
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        public double? DefaultValue { get; set; }
    }
}
