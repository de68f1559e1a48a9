/*
 * Value converters that turn a TaskVM into what the task row shows: a re-render flag, underline,
 * cursor, memory status icon and message, foreground brushes, VIP cost visibility and text, AI
 * button availability and zipping visibility. Each class overrides Convert from MConverterBasic
 * and reads the task's status, flags, labels, speed text and creation time, and some also override
 * GetDefault. The underline and cursor converters test the same three cases in the same order, so
 * a change to one should be mirrored in the other. Several results depend on DateTime.Now and are
 * only as current as the last time the binding re-evaluates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GARLEZO.Basic;
using GARLEZO.Basic.Converters;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Pictures.ViewModels.Tasks;
using GARLEZO.Pictures.Views.Pages;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks;

namespace GARLEZO.Pictures.Views.UCs
{
    /// <summary>
    /// True only when Status is 1 and changepoolsource is positive. A changepoolsource of zero or
    /// less gives false.
    /// </summary>
    internal class IsMemoryReRenderStatusConverter : MConverterBasic<TaskVM, bool>
    {
        #region Methods

        public override bool Convert(TaskVM data)
        {
            return data.Status == 1 && data.changepoolsource > 0;
        }

        #endregion
    }

    /// <summary>
    /// 重新渲染或排队等待时的下划线
    /// </summary>
    internal class MemoryReRenderTextDecorationConverter : MConverterBasic<TaskVM, TextDecorationCollection>
    {
        #region Methods

        /// <summary>
        /// The first match wins: re-render label, then pool-source change, then queue waiting, and
        /// null means no decoration. For example, Status 1 with the label and changepoolsource 2
        /// returns the custom-pen underline, not TextDecorations.Underline.
        /// </summary>
        public override TextDecorationCollection Convert(TaskVM data)
        {
            if (data.Status == 1) {
                // A null Labels counts as having no label.
                if (data.Labels?.Contains("task_speed_re_render") ?? false) {
                    // A 1-unit pen with font-recommended position and thickness, in a new
                    // collection built on each call.
                    var underline = new TextDecoration(TextDecorationLocation.Underline, new Pen(WebColor2SolidColorBrush.FromWebColorToBrush("#FF8C00"), 1), 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended);
                    return new TextDecorationCollection { underline };
                }
            }
            if (data.Status == 1 && data.changepoolsource > 0) {
                return TextDecorations.Underline;
            }
            // Queue waiting is tested whatever the Status is, so it can also underline tasks
            // outside Status 1.
            if (IsQueueWaitingStatus(data)) {
                var underline = new TextDecoration(TextDecorationLocation.Underline, new Pen(WebColor2SolidColorBrush.FromWebColorToBrush("#14BE83"), 1), 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended);
                return new TextDecorationCollection { underline };
            }
            return null;
        }

        /// <summary>
        /// Compares Speed exactly against the upload and download waiting texts from
        /// TransferProcessService, and null or empty Speed is never waiting. The same helper
        /// appears again in the cursor and foreground converters.
        /// </summary>
        private static bool IsQueueWaitingStatus(TaskVM data)
        {
            if (string.IsNullOrEmpty(data.Speed)) {
                return false;
            }
            return data.Speed == TransferProcessService.ConstUploadWaitingText || data.Speed == TransferProcessService.ConstDownloadWaitingText;
        }

        #endregion
    }

    /// <summary>
    /// 重新渲染或排队等待时显示手形光标
    /// </summary>
    internal class MemoryReRenderCursorConverter : MConverterBasic<TaskVM, Cursor>
    {
        #region Methods

        /// <summary>
        /// Returns Hand for exactly the cases that get an underline, so the underline and the hand
        /// cursor appear together. Every other case returns Arrow.
        /// </summary>
        public override Cursor Convert(TaskVM data)
        {
            if (data.Status == 1) {
                if (data.Labels?.Contains("task_speed_re_render") ?? false) {
                    return Cursors.Hand;
                }
            }
            if (data.Status == 1 && data.changepoolsource > 0) {
                return Cursors.Hand;
            }
            if (IsQueueWaitingStatus(data)) {
                return Cursors.Hand;
            }
            return Cursors.Arrow;
        }

        private static bool IsQueueWaitingStatus(TaskVM data)
        {
            if (string.IsNullOrEmpty(data.Speed)) {
                return false;
            }
            return data.Speed == TransferProcessService.ConstUploadWaitingText || data.Speed == TransferProcessService.ConstDownloadWaitingText;
        }

        #endregion
    }


    /// <summary>
    /// Visible when Flags contains either memory flag. A null Flags collapses the icon.
    /// </summary>
    internal class StatusIconShowConverter : MConverterBasic<TaskVM, Visibility>
    {
        #region Methods

        public override Visibility Convert(TaskVM data)
        {
            if (data.Flags != null) {
                if (data.Flags.Contains("VpsMemSuspend") || data.Flags.Contains("VpsMemToMode4"))
                    return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public override Visibility GetDefault()
        {
            return Visibility.Collapsed;
        }
        #endregion
    }

    /// <summary>
    /// When both flags are present, VpsMemSuspend wins, with the same precedence as
    /// StatusIconPathConverter. Null means no message.
    /// </summary>
    internal class StatusOtherShowConverter : MConverterBasic<TaskVM, string>
    {
        #region Methods

        public override string Convert(TaskVM data)
        {
            if (data.Flags != null) {
                if (data.Flags.Contains("VpsMemSuspend"))
                    return "超内存，已暂停";
                else if (data.Flags.Contains("VpsMemToMode4"))
                    return "此任务已为您升级内存";
            }
            return null;
        }

        #endregion
    }


    /// <summary>
    /// Returns the glyph drawn in the status icon. It checks the flags in the same order as
    /// StatusOtherShowConverter, so the glyph and the message always match.
    /// </summary>
    internal class StatusIconPathConverter : MConverterBasic<TaskVM, string>
    {
        #region Methods

        public override string Convert(TaskVM data)
        {
            if (data.Flags != null) {
                if (data.Flags.Contains("VpsMemSuspend"))
                    return "i";
                else if (data.Flags.Contains("VpsMemToMode4"))
                    return "⇑";
            }
            return null;
        }

        #endregion
    }
    /// <summary>
    /// 显示挂起提示文字时使用的前置色字符转换
    /// 在底部提示条 其他状态下状态文字要显示白色，如果是正在保存中，并且提示条是白色的，那么字要显示黑色
    /// </summary>
    internal class TipTextForcegroundConverter : MConverterBasic<TaskVM, Brush>
    {
        #region Methods

        /// <summary>
        /// Black only while Status is 1 and StoppedSaveImage is false. Every other case, including
        /// a stopped save, gives white.
        /// </summary>
        public override Brush Convert(TaskVM data)
        {
            if (data.Status == 1 && !data.StoppedSaveImage) {
                return Brushes.Black;
            }
            return Brushes.White;
        }

        public override Brush GetDefault()
        {
            return Brushes.White;
        }
        #endregion
    }

    /// <summary>
    /// 给前台的转换
    /// </summary>
    internal class TaskVM2ShowForcegroundConverter : MConverterBasic<TaskVM, Brush>
    {
        #region Members

        /// <summary>
        /// Age thresholds for Preview tasks. They are static and shared by every instance.
        /// </summary>
        private static TimeSpan ThreeMinutes = TimeSpan.FromMinutes(3);
        private static TimeSpan OneMinute = TimeSpan.FromMinutes(1);

        #endregion

        #region Methods

        /// <summary>
        /// The first match wins: queue waiting, then user stop, then stopped save, then a
        /// status-specific rule. Statuses without a case, and cases that break out, end in white.
        /// </summary>
        public override Brush Convert(TaskVM data)
        {
            if (IsQueueWaitingStatus(data))
            {
                return WebColor2SolidColorBrush.FromWebColorToBrush("#14BE83");
            }
            if (data.UserStopped) {
                return WebColor2SolidColorBrush.FromWebColorToBrush("#C62B2B");
            }
            if (data.StoppedSaveImage) {
                return WebColor2SolidColorBrush.FromWebColorToBrush("#C62B2B");
            }
            switch (data.Status) {
                case TaskStatus.Preview: {
                    // A local Preview task (not uploading or transferring) changes color with age.
                    // Created 2 minutes ago, it fails the three-minute check and passes the
                    // one-minute check, giving #B88538. Under one minute it breaks out to white.
                    if (!data.IsUploadStatus && !data.IsTransferingItem) {
                        var createTime = data.CreateTime.GetDateTime();
                        if (DateTime.Now > createTime + ThreeMinutes) {
                            return WebColor2SolidColorBrush.FromWebColorToBrush("#F4644D");
                        }
                        else if (DateTime.Now > createTime + OneMinute) {
                            return WebColor2SolidColorBrush.FromWebColorToBrush("#B88538");
                        }
                    }
                    else {
                        // An uploading or transferring Preview task asks CreateTaskService for its
                        // preview status. Any status other than Uploading gets #50A734.
                        if (CreateTaskService.GetTaskPreviewStatus(data.Id) != TaskPreviewStatus.Uploading) {
                            return WebColor2SolidColorBrush.FromWebColorToBrush("#50A734");
                        }
                        return Brushes.White;
                    }
                    break;
                }
                case TaskStatus.Rendering: {
                    // The re-render label is checked before the pool-source change, the same order
                    // the underline and cursor converters use.
                    if (data.Labels?.Contains("task_speed_re_render") ?? false)
                    {
                        return WebColor2SolidColorBrush.FromWebColorToBrush("#FF8C00");
                    }
                    if (data.changepoolsource > 0) {
                        return WebColor2SolidColorBrush.FromWebColorToBrush("#26A8E3");
                    }
                    if (data.Mode == TaskRenderMode.FastHighCost184) {
                        // A FastHighCost184 task keeps this brush until 02:00 on the day after its
                        // creation date. For example, a task created at 15:00 keeps it until 02:00
                        // the next day. IsMini tasks never get it.
                        if (DateTime.Now < data.CreateTime.GetDateTime().Date.AddDays(1).AddHours(2) && !data.IsMini) {
                            return WebColor2SolidColorBrush.FromWebColorToBrush("#21b1b4");
                        }
                    }
                    return Brushes.White;
                }
                case TaskStatus.Downloaded: {
                    // A downloaded task with files stays white while it is under 14 days old, its
                    // files are unchanged and its folder has not been opened, and otherwise it
                    // gets #666666. A task with no files, or not IsDownloaded, gets #50A734.
                    if (data.FileList != null && data.FileList.Count > 0 && data.IsDownloaded) {
                        if (DateTime.Now - data.CreateTime.GetDateTime() < TimeSpan.FromDays(14) && data.DownloadFileNotChanged && data.NotOpenDired) {
                            return Brushes.White;
                        }
                        return WebColor2SolidColorBrush.FromWebColorToBrush("#666666");
                    }
                    return WebColor2SolidColorBrush.FromWebColorToBrush("#50A734");
                }
                case TaskStatus.Suspend: {
                    // Only suspendtype 1 stays white; every other suspend type gets #26A8E3.
                    if (data.suspendtype == 1) {
                        return Brushes.White;
                    }
                    return WebColor2SolidColorBrush.FromWebColorToBrush("#26A8E3");
                }
                case TaskStatus.Error: {
                    return WebColor2SolidColorBrush.FromWebColorToBrush("#F4644D");
                }
                case TaskStatus.Zipping: {
                    // A cancelled transfer while zipping uses the same brush as a user stop.
                    if (data.TransferType == TransferType.Cancel) {
                        return WebColor2SolidColorBrush.FromWebColorToBrush("#C62B2B");
                    }
                    return WebColor2SolidColorBrush.FromWebColorToBrush("#50A734");
                }
                case TaskStatus.Transmittable: {
                    return Brushes.White;
                }
                case TaskStatus.Stoped: {
                    return Brushes.White;
                }
            }
            return Brushes.White;
        }

        public override Brush GetDefault()
        {
            return Brushes.White;
        }

        private static bool IsQueueWaitingStatus(TaskVM data)
        {
            if (string.IsNullOrEmpty(data.Speed)) {
                return false;
            }
            return data.Speed == TransferProcessService.ConstUploadWaitingText || data.Speed == TransferProcessService.ConstDownloadWaitingText;
        }

        #endregion
    }

    

    /// <summary>
    /// 显示任务条时的转换 - 根据VIP状态控制显示
    /// </summary>
    internal class ShowTaskVipMoneyConverter : MConverterBasic<TaskVM, Visibility>
    {
        #region Methods

        /// <summary>
        /// Visible only when all of these hold: VipMoney is non-zero, the current user's
        /// picturelevel2 is at most 1, the task's VipLevel is null or at most 1, and Mode is in the
        /// listed set. Any miss collapses it.
        /// </summary>
        public override Visibility Convert(TaskVM data)
        {
            // The app and current user are fetched on every conversion, so a change in the user's
            // level shows the next time the binding re-evaluates.
            var app = Application.Current.GetApp();
            // VipMoney不为0且非VIP用户
            if (data.VipMoney != 0 && app.CurrentUser.picturelevel2 <= 1)
            {
                // 如果用户有VipLevel且大于1（已购买升级），则不显示
                if (data.VipLevel == null || data.VipLevel.Value <= 1)
                {
                    // Accepts modes 2 to 6 and 8 to 11. Mode 7 and any other value collapse the
                    // element.
                    if (data.Mode == 8
                        || data.Mode == 9
                        || data.Mode == 10
                        || data.Mode == 11
                        || data.Mode == 5
                        || data.Mode == 6
                        || data.Mode == 2
                        || data.Mode == 3
                        || data.Mode == 4)
                    {
                        return Visibility.Visible;
                    }
                }
            }
            return Visibility.Collapsed;
        }

        #endregion
    }

    internal class MoneyConverter : MConverterBasic<TaskVM, string>
    {
        #region Methods

        public override string Convert(TaskVM data)
        {
            // The text comes entirely from GrossToFloatMoneyText applied to VipMoney, with no
            // status checks, so it is produced even when ShowTaskVipMoneyConverter hides it.
            return data.VipMoney.GrossToFloatMoneyText();
        }

        #endregion
    }

    /// <summary>
    /// AI转换显示按钮
    /// </summary>
    internal class CanAIBtnConverter : MConverterBasic<TaskVM, bool>
    {
        #region Methods

        /// <summary>
        /// True only for a Downloaded task with at least one file, created within the last 14 days
        /// as measured at conversion time. This uses the same 14-day window as the Downloaded
        /// foreground rule.
        /// </summary>
        public override bool Convert(TaskVM data)
        {
            if (data.Status == TaskStatus.Downloaded && data.FileList != null && data.FileList.Count > 0) {
                var createTime = data.CreateTime.GetDateTime();
                if (createTime > DateTime.Now.AddDays(-14)) {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }

    /// <summary>
    /// 压缩包转换
    /// </summary>
    internal class ZippingConverter2 : MConverterBasic<TaskVM, Visibility>
    {
        #region Methods

        /// <summary>
        /// Visible only for a Preview task whose preview status in CreateTaskService is Zipping.
        /// Every other status collapses it.
        /// </summary>
        public override Visibility Convert(TaskVM data)
        {
            if (data.Status == TaskStatus.Preview) {
                if (CreateTaskService.GetTaskPreviewStatus(data.Id) != TaskPreviewStatus.Zipping) {
                    return Visibility.Collapsed;
                }
                else {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        #endregion
    }
}
