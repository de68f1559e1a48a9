/*
 * Edits the settings of one or several cameras in a dialog. The caller fills CamList, the default
 * resolution and the frame index range before the window loads. Loaded then copies either the
 * single camera's values or the defaults into the input boxes. Width, height and aspect-ratio
 * edits go through RefreshSizeChanged, which passes them to CommonFunctions.OnSizeChanged unless
 * isInit marks a programmatic fill. In fs mode a time limit is derived from the longer image side
 * until the user edits it, tracked by istimelimitchanged and isResettingTimeLimit. Save writes the
 * boxes back to the single camera, or only the ticked groups to every camera in the list, and then
 * closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARLEZO.RenderConfig.Commons;
using GARLEZO.RenderConfig.Commons.Services;
using System.Windows;
using System.Windows.Input;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// CamModifyWnd.xaml 的交互逻辑
    /// </summary>
    public partial class CamModifyWnd
    {
        #region 默认限时时间设定
        /// <summary>
        /// Pairs a size threshold in pixels with the default time limit used when the longer image
        /// side is above that threshold.
        /// </summary>
        struct SizeToTL
        {
            public int Size { get; set; }
            public int TL { get; set; }

            public SizeToTL(int size, int tl)
            {
                Size = size; TL = tl;
            }
        }

        /// <summary>
        /// Kept in descending Size order because ResetTimeLimit takes the first entry whose Size is
        /// below the longer side; the final 0 entry catches every positive size.
        /// </summary>
        static List<SizeToTL> sizeToTLs = new List<SizeToTL>
        {
            new SizeToTL(9000,720),
            new SizeToTL(8000,660),
            new SizeToTL(7000,600),
            new SizeToTL(6000,480),
            new SizeToTL(5000,360),
            new SizeToTL(4000,300),
            new SizeToTL(3000,240),
            new SizeToTL(0,120)
        };
        #endregion

        /// <summary>
        /// TF8渲染，CamModifyWnd和CamExportWnd共用这个标记
        /// </summary>
        public static bool isfs = false;

        /// <summary>
        /// 当前相机
        /// </summary>
        CamVM Current;
        /// <summary>
        /// 分辨率发生修改
        /// </summary>
        bool isChangedRes = false;
        /// <summary>
        /// Raised while Loaded fills the boxes, so the ValueChanged events this causes skip the
        /// width, height and ratio sync in RefreshSizeChanged.
        /// </summary>
        bool isInit = false;
        /// <summary>
        /// m值被修改
        /// </summary>
        bool isResettingTimeLimit = false;
        /// <summary>
        /// 限时时间发生了更新
        /// </summary>
        bool istimelimitchanged = false;
        /// <summary>
        /// Default resolution, shown in batch mode and when the single camera has no resolution of
        /// its own.
        /// </summary>
        public double ResWidth { get; set; }
        public double ResHeight { get; set; }
        /// <summary>
        /// Bounds copied into txtFrameIndex in Loaded.
        /// </summary>
        public int FrameIndexBegin { get; set; }
        public int FrameIndexEnd { get; set; }
        /// <summary>
        /// Must be set before the window loads. Exactly one entry selects single-camera editing,
        /// and any other count selects batch editing.
        /// </summary>
        public List<CamVM> CamList { get; internal set; }

        public CamModifyWnd()
        {
            this.InitializeComponent();

            Loaded += CamModifyWnd_Loaded;
        }

        private void CamModifyWnd_Loaded(object sender,RoutedEventArgs e)
        {
            // Time-limit controls are shown only in fs mode; isfs is static, so its value carries
            // over between windows.
            if (!isfs)
            {
                titletimelimit.Visibility = Visibility.Collapsed;
                txtTimelimit.Visibility = Visibility.Collapsed;
                titletimelimitunit.Visibility = Visibility.Collapsed;
            }
            
            //可修样张的范围
            txtFrameIndex.MaxValue = FrameIndexEnd;
            txtFrameIndex.MinValue = FrameIndexBegin;
            if (CamList.Count == 1)
            {
                txtm.Visibility = Visibility.Collapsed;

                // A non-null Current is what SaveBtn_Click uses to tell single mode from batch
                // mode.
                Current = CamList[0];

                isInit = true;
                
                cbLocked.IsChecked = Current.LockProc;
                cbSize.IsChecked = true;
                // A camera without its own resolution starts from the default ResWidth x
                // ResHeight.
                if (Current.IsChangedResolution)
                {
                    txtHeight.Value = Current.Resolution.Height;
                    txtWidth.Value = Current.Resolution.Width;
                }
                else
                {
                    txtHeight.Value = ResHeight;
                    txtWidth.Value = ResWidth;
                }
                
                // The ratio box gets width divided by height; for example, 1920 x 1080 gives about
                // 1.78.
                txtImageProc.ChangeValue(txtWidth.Value / txtHeight.Value);

                //相机限时时间设置
                if (Current.TimeLimit != null)
                {
                    txtTimelimit.Value = Current.TimeLimit.Value;
                }
                else
                {
                    // With no stored limit, a default is derived from the size just entered.
                    ResetTimeLimit();
                }
                cbNote.IsChecked = true;
                cbFrameList.IsChecked = true;
                txtNote.Text = Current.Note;
                // A missing frame index is shown as 0.
                txtFrameIndex.ChangeValue(Current.FrameIndex ?? 0);

                isInit = false;
            }
            else
            {
                // Batch mode shows how many cameras will change and starts from the default
                // resolution.
                camcount.Text = CamList.Count.ToString();

                isInit = true;

                txtWidth.Value = ResWidth;
                txtHeight.Value = ResHeight;
                txtImageProc.ChangeValue(ResWidth / ResHeight);

                isInit = false;
            }
        }
        /// <summary>
        /// 锁定宽高比事件响应重复
        /// </summary>
        void RefreshSizeChanged(IntTextBox txtChanged)
        {
            if (isInit)
            {
                return;
            }

            int width = 0; int height = 0;
            // OnSizeChanged receives the box that changed and the lock state, with an unset
            // checkbox read as unlocked.
            CommonFunctions.OnSizeChanged(txtChanged, cbLocked.IsChecked.GetValueOrDefault(), txtWidth,txtHeight,txtImageProc,ref width,ref height);
        }
        private void cbLocked_CheckChanged(object sender, EventArgs e)
        {
            // Toggling the lock re-syncs the sizes from the ratio box.
            RefreshSizeChanged(txtImageProc);
        }
        private void txtImageProc_ValueChanged(object sender, EventArgs e)
        {
            RefreshSizeChanged(txtImageProc);
        }
        /// <summary>
        /// Sets the default limit from the longer side of the image. isResettingTimeLimit is raised around the
        /// assignment so IntTextBox_ValueChanged does not mark the limit as user-edited.
        /// </summary>
        private void ResetTimeLimit()
        {
            if (isfs == false)
            {
                return;
            }

            // For example, 1920 x 1080 gives 1920; the scan passes 9000 through 3000, stops at 0
            // and sets 120. For 6500 x 4000 the scan sets 480. A side exactly equal to a threshold
            // falls to the next entry, so 6000 gives 360. A longer side of 0 or less matches no
            // entry and leaves the box unchanged.
            int maxsize = (int)Math.Max(txtWidth.Value, txtHeight.Value);

            foreach (var sizeToTL in sizeToTLs)
            {

                if (sizeToTL.Size < maxsize)
                {
                    isResettingTimeLimit = true;
                    txtTimelimit.Value = sizeToTL.TL;
                    isResettingTimeLimit = false;
                    return;
                }
            }
        }

        /// <summary>
        /// The frame index is saved only when its checkbox is ticked; otherwise frameIndex stays null and,
        /// in single mode, clears the camera's stored index.
        /// </summary>
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // 获取样张范围
            int? frameIndex = null;
            if (cbFrameList.IsChecked.GetValueOrDefault())
            {
                frameIndex = (int)txtFrameIndex.Value;
            }

            if (null != Current)
            {
                double width = 0;
                double height = 0;
                string note = string.Empty;

                bool isChangedRes = false;

                #region 设置单个相机
                if (cbSize.IsChecked.GetValueOrDefault())
                {
                    //如果没有选择分辨率，则需要判断样张宽高是否合理
                    short widthSize;
                    // The text must parse as a short from 1 to 32767; otherwise the handler
                    // returns without setting DialogResult, so the dialog stays open and nothing
                    // is saved.
                    if (short.TryParse(txtWidth.Text, out widthSize) && widthSize > 0)
                    {
                    }
                    else
                    {
                        return;
                    }

                    short heightSize;
                    if (short.TryParse(txtHeight.Text, out heightSize) && heightSize > 0)
                    {
                    }
                    else
                    {
                        return;
                    }
                    if (width != widthSize || height != heightSize)
                    {
                        isChangedRes = true;
                    }
                    width = widthSize;
                    height = heightSize;
                }
                else
                {
                    if (width == 0 && height == 0)
                    {
                        isChangedRes = false;
                    }
                }
                // An unticked note box saves an empty string, which clears the camera's note.
                if (cbNote.IsChecked.GetValueOrDefault())
                {
                    note = txtNote.Text;
                }

                //设定是单个相机
                Current.IsChangedResolution = isChangedRes;
                // The time limit box is written back to Current only in fs mode.
                if (isfs)
                {
                    Current.TimeLimit = (int)txtTimelimit.Value;
                }
                Current.LockProc = cbLocked.IsChecked.GetValueOrDefault();
                Current.Note = note;
                // If the size box is unticked, width and height are still 0 here, so Resolution
                // becomes 0 x 0.
                Current.Resolution = new Size(width, height);
                Current.FrameIndex = frameIndex;
                #endregion
            }
            //批量设置
            else
            {
                #region 设置指定分辨率
                // In batch mode each group is applied only when its box is ticked, unticked groups
                // leave every camera's values as they were, and the time limit is never written.
                if (cbSize.IsChecked.GetValueOrDefault())
                {
                    //如果没有选择分辨率，则需要判断样张宽高是否合理
                    short width;
                    // Same short-range check as single mode; invalid text leaves the dialog open
                    // with no camera changed.
                    if (short.TryParse(txtWidth.Text, out width) && width > 0)
                    {
                    }
                    else
                    {
                        return;
                    }
                    short height;
                    if (short.TryParse(txtHeight.Text, out height) && height > 0)
                    {
                    }
                    else
                    {
                        return;
                    }

                    foreach (var item in CamList)
                    {
                        //设定分辨率
                        item.IsChangedResolution = true;
                        item.LockProc = cbLocked.IsChecked.GetValueOrDefault();
                        item.Resolution = new Size(width, height);
                    }
                }
                #endregion
                
                #region 设置样张范围
                // Unlike single mode, an unticked frame box keeps each camera's existing index.
                if (frameIndex != null)
                {
                    foreach (var item in CamList)
                    {
                        item.FrameIndex = frameIndex;
                    }
                }
                #endregion

                #region 批量加备注名称
                if (cbNote.IsChecked.GetValueOrDefault())
                {
                    foreach (var item in CamList)
                    {
                        item.Note = txtNote.Text;
                    }
                }
                #endregion
            }
            // Closes the dialog as accepted; none of the early returns above reach this line.
            DialogResult = true;
        }

        private void txtNote_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the disabled note box with the left button enables its checkbox.
            if(false == txtNote.IsEnabled)//只读状态
            {
                if(MouseButtonState.Pressed == e.LeftButton)
                {
                    if (2 == e.ClickCount)
                    {
                        cbNote.IsEnabled = true;
                    }
                }
            }
        }

        private void IntTextBox_ValueChanged(object sender,EventArgs e)
        {
            // Any value change that ResetTimeLimit did not raise counts as a user edit, and from
            // then on size changes stop recomputing the limit.
            if (!isResettingTimeLimit)
            {
                istimelimitchanged = true;
            }
        }

        private void txtHeight_ValueChanged(object sender,EventArgs e)
        {
            // Until the user edits the limit, each size change recomputes the default limit from
            // the new size before the sizes are synced.
            if (!istimelimitchanged)
            {
                ResetTimeLimit();
            }
            RefreshSizeChanged(txtHeight);
        }

        private void txtWidth_ValueChanged(object sender,EventArgs e)
        {
            if (!istimelimitchanged)
            {
                ResetTimeLimit();
            }
            RefreshSizeChanged(txtWidth);
        }

        /// <summary>
        /// 用于在非文本框位置获取鼠标单击，来让文本框脱离焦点，从而显示提示文本
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            focused.Focus();
        }
    }
}
