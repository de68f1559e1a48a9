/*
 * Turns render-task data into what a task-list row shows: the status text, whether pausing is
 * allowed, the pause tooltip and the status colour. RenderTaskVM extends TaskVMBasic. Most of its
 * properties raise change notifications through base.Set. Total, ComplatedCount and the base
 * transfer flag each recompute IsVideoTransfering, so that flag always follows the latest of the
 * three. The IRenderTaskVM members forward straight to base members. The converters read a
 * RenderTaskVM, or an array of bound values, and choose a result from Status, UserStopValue,
 * suspendtimes, CreateTime and the transfer type.
 */
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Basic.Views;
using System;
using System.Collections.Generic;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Basic.Converters;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using GARLEZO.Basic.Services.Languages;
using System.Windows.Media;
using GARLEZO.Renders.Models;
using GARLEZO.Basic.Services.Extends;
using Newtonsoft.Json;
using SolreRa.Shared.Recorder;

namespace GARLEZO.Video.Views.UCs
{
	public class RenderTaskVM : TaskVMBasic, CanMouseOverVM, IDataTableItem, IRenderTaskVM
	{
		public bool IsMouseOver
		{
			get
			{
				return this._IsMouseOver_private;
			}
			set
			{
				base.Set<bool>(ref this._IsMouseOver_private, value, "IsMouseOver");
			}
		}

		public bool IsLineSelected
		{
			get
			{
				return this._IsLineSelected_private;
			}
			set
			{
				base.Set<bool>(ref this._IsLineSelected_private, value, "IsLineSelected");
			}
		}

		public int RowIndex
		{
			get
			{
				return this._RowIndex_private;
			}
			set
			{
				base.Set<int>(ref this._RowIndex_private, value, "RowIndex");
			}
		}

		public bool IsMouseSelected
		{
			get
			{
				return this._IsMouseSelected_private;
			}
			set
			{
				base.Set<bool>(ref this._IsMouseSelected_private, value, "IsMouseSelected");
			}
		}

		public bool IsFreeMode
		{
			get
			{
				return this._IsFreeMode_private;
			}
			set
			{
				base.Set<bool>(ref this._IsFreeMode_private, value, "IsFreeMode");
			}
		}

		public int MachineCount { get; set; }

		public string SoftName { get; set; }

		public string DownloadDir { get; set; }

		public int? VipLevel { get; set; }

		public int RenderingCount
		{
			get
			{
				return this._RenderingCount_private;
			}
			set
			{
				base.Set<int>(ref this._RenderingCount_private, value, "RenderingCount");
			}
		}

		public string FrameList
		{
			get
			{
				return this._FrameList_private;
			}
			set
			{
				base.Set<string>(ref this._FrameList_private, value, "FrameList");
			}
		}

		public int ComplatedCount
		{
			get
			{
				return this._ComplatedCount_private;
			}
			set
			{
				base.Set<int>(ref this._ComplatedCount_private, value, "ComplatedCount");
				// Recomputes IsVideoTransfering after the new count is stored, because that flag
				// compares this count with Total.
				this.UpdateVideoTransfering();
			}
		}

		public int RenderingAndComplateCount
		{
			get
			{
				return this._RenderingAndComplateCount_private;
			}
			set
			{
				base.Set<int>(ref this._RenderingAndComplateCount_private, value, "RenderingAndComplateCount");
			}
		}

		public bool HasResumeTask { get; set; }

		public bool Resumed
		{
			get
			{
				return this._Resumed_private;
			}
			set
			{
				base.Set<bool>(ref this._Resumed_private, value, "Resumed");
			}
		}

		public bool SuspendInsufficientBalance
		{
			get
			{
				return this.private_SuspendInsufficientBalance;
			}
			set
			{
				base.Set<bool>(ref this.private_SuspendInsufficientBalance, value, "SuspendInsufficientBalance");
			}
		}

		public bool CanRenderLight { get; set; }

		public int Total
		{
			get
			{
				return this.private_Total;
			}
			set
			{
				base.Set<int>(ref this.private_Total, value, "Total");
				// Total is the other operand of the IsVideoTransfering comparison, so it triggers
				// the same recompute.
				this.UpdateVideoTransfering();
			}
		}

		/// <summary>
		/// IsVideoTransfering is true only when every frame is counted as complete and the base
		/// item is transferring. For example, Total 10, ComplatedCount 10 and IsTransferingItem
		/// true gives true, while ComplatedCount 9 gives false. Total 0 with ComplatedCount 0 also
		/// counts as equal.
		/// </summary>
		internal void UpdateVideoTransfering()
		{
			if(this.Total == this.ComplatedCount && base.IsTransferingItem)
			{
				this.IsVideoTransfering = true;
			}
			else
			{
				this.IsVideoTransfering = false;
			}
		}

		public int DownloadingStatus
		{
			get
			{
				return this._DownloadingStatus_private;
			}
			set
			{
				base.Set<int>(ref this._DownloadingStatus_private, value, "DownloadingStatus");
			}
		}
		public string Model { get; set; }


		public string LightJobId { get; set; }


		public bool IsPartComplated { get; set; }
		public string OwnerName { get; set; }
		public bool IsGpuRender { get; set; }
		public string renderzipfile { get; set; }
		public string SoftVersion { get; set; }
		public string PluginVersion { get; set; }
		public string RenderName { get; set; }

		public bool IsVideoTransfering
		{
			get
			{
				return this._IsVideoTransfering_private;
			}
			set
			{
				base.Set<bool>(ref this._IsVideoTransfering_private, value, "IsVideoTransfering");
			}
		}

		public int suspendtimes
		{
			get
			{
				return this._suspendtimes_private;
			}
			set
			{
				base.Set<int>(ref this._suspendtimes_private, value, "suspendtimes");
			}
		}



		public int OneFrameRenderOutputFileNum { get; set; }

		/// <summary>
		/// Runs the base handling first, then recomputes the video flag, because IsTransferingItem
		/// is the third input to that flag.
		/// </summary>
		protected override void OnIsTransferingItemChanged()
		{
			base.OnIsTransferingItemChanged();
			this.UpdateVideoTransfering();
		}

		/// <summary>
		/// These explicit interface members return the base values. Members without a setter are
		/// read-only through IRenderTaskVM.
		/// </summary>
		long IRenderTaskVM.Id
		{
			get
			{
				return base.Id;
			}
		}

		string IRenderTaskVM.ShowId
		{
			get
			{
				return base.ShowId;
			}
		}

		Dictionary<string, string> IRenderTaskVM.Properties
		{
			get
			{
				return base.Properties;
			}
			set
			{
				base.Properties = value;
			}
		}

		string IRenderTaskVM.OutputFilename
		{
			get
			{
				return base.OutputFilename;
			}
		}

		string IRenderTaskVM.Camera
		{
			get
			{
				return base.Camera;
			}
			set
			{
				base.Camera = value;
			}
		}

		string IRenderTaskVM.Layer
		{
			get
			{
				return base.Layer;
			}
			set
			{
				base.Layer = value;
			}
		}

		string IRenderTaskVM.Take
		{
			get
			{
				return base.Take;
			}
			set
			{
				base.Take = value;
			}
		}

		string IRenderTaskVM.TaskName
		{
			get
			{
				return base.TaskName;
			}
		}

		long IRenderTaskVM.CreateTime
		{
			get
			{
				return base.CreateTime;
			}
		}

		public RenderTaskVM()
		{
		}


        private bool _IsMouseOver_private;

        private  bool _IsLineSelected_private;

        private int _RowIndex_private;

        private  bool _IsMouseSelected_private;

        private  bool _IsFreeMode_private;



        private int _RenderingCount_private;

        private string _FrameList_private;

        private int _ComplatedCount_private;

        private int _RenderingAndComplateCount_private;

        private bool _Resumed_private;

        private bool private_SuspendInsufficientBalance;

        private int private_Total;

        private int _DownloadingStatus_private;
        private bool _IsVideoTransfering_private;
        private int _suspendtimes_private;
    }
        /// <summary>
        /// Builds the status text. A non-null Speed means a transfer is active, and that case takes
        /// priority over Status. If the user stopped the task, a fixed text is returned. Otherwise
        /// a resource key is built as "TaskList.Status" plus the status number plus a suffix.
        /// </summary>
        internal class RenderStatus2ShowTextConverter : MConverterBasic<RenderTaskVM, string>
    {
        public override string Convert(RenderTaskVM data)
        {
            if (data.Speed != null)
            {
                if (data.IsTransferingItem)
                {
                    // Download and cache-download flags are checked before upload flags. If both
                    // kinds of flag are set, the download text wins.
                    if (data.TransferType.HasFlag(TransferType.DOWNLOAD) || data.TransferType.HasFlag(TransferType.DOWNLOAD_TO_CACHE))
                        return LanguageS.GetConstText("TaskList.StatusDnloadProc") + data.Speed;

                    if (data.TransferType.HasFlag(TransferType.UPLOAD) || data.TransferType.HasFlag(TransferType.UPLOAD_TO_CACHE))
                        return LanguageS.GetConstText("TaskList.StatusUploadProc") + data.Speed;
                }
                // When the item is not flagged as transferring, or no matching flag is set,
                // IsUploadStatus chooses between the upload text and the download text.
                if (data.IsUploadStatus)
                {

                    return LanguageS.GetConstText("TaskList.StatusUploadProc") + data.Speed;
                }
                return LanguageS.GetConstText("TaskList.StatusDnloadProc") + data.Speed;
            }

            if (data.UserStopped)
                return "用户急停";

            // Suffix appended to the resource key. For example, Status 2 with UserStopValue 1
            // gives "TaskList.Status21".
            string allendstatus = "";
            switch (data.Status)
            {
                //排队
                case 0:
                case 4:
                case 7:
                case 8:
                    {
                        // Every keyed status ends here: either a direct case, or a jump from
                        // another case that has already set the suffix.
                        System.IRecorderNoCallerEx.LogFastV(Logger.Info, "status changed ed",data.Status,allendstatus);

                        return LanguageS.GetConstText("TaskList.Status" + data.Status.ToString() + allendstatus);
                    }
                //渲染中
                case 1:
                    {
                        // Any nonzero UserStopValue during rendering gives key
                        // "TaskList.Status11".
                        if (data.UserStopValue != 0)
                        {
                            allendstatus = "1";

                            goto case 0;
                        }
                        var total = data.Total;
                        var com = data.ComplatedCount;
                        // With no frame total, Maya, C4D or a task that cannot render light shows
                        // plain "TaskList.Status1". Any other software shows "TaskList.Status12".
                        if (total == 0)
                        {
                            var softname = data.SoftName.ToLower();
                            if (softname == "maya" || softname == "c4d" || !data.CanRenderLight)
                            {
                                goto case 0;
                            }
                            allendstatus = "2";

                            goto case 0;
                        }
                        else if (total >= 100)
                        {
                            // Totals of 100 or more are shown as a percentage with up to two
                            // decimals. For example, 37 of 200 gives "18.5%".
                            var str = LanguageS.GetConstText("TaskList.StatusFormat");
                            var vpercent = ((double)com * 100) / total;
                            return string.Format(str, (vpercent.ToString("0.##") + "%"));
                        }
                        else
                        {
                            // Totals under 100 are shown as a count. For example, 3 of 20 gives
                            // "3/20".
                            return string.Format(LanguageS.GetConstText("TaskList.StatusFormat"), (com.ToString() + '/' + total.ToString()));
                        }
                    }
                //暂停
                case 2:
                    {
                        // UserStopValue 1 gives key "Status21", 2 gives "Status22", and any other
                        // value gives "Status23".
                        if (data.UserStopValue == 1)
                        {
                            allendstatus = "1";

                            goto case 0;
                        }
                        else if (data.UserStopValue == 2)
                        {
                            allendstatus = "2";

                            goto case 0;
                        }

                        allendstatus = "3";
 
                        goto case 0;
                    }
                //失败
                case 5:
                    {
                        // A failure with Mode 7 uses key "Status51". Any other mode uses
                        // "Status5".
                        if (data.Mode != 7)
                        {
                            goto case 0;
                        }
                        else
                        {
                            allendstatus = "1";

                            goto case 0;
                        }
                    }
                //余额不足
                case 3:
                    {
                        // Status 3 uses "Status31" only when SuspendInsufficientBalance is set,
                        // and plain "Status3" otherwise.
                        if (!data.SuspendInsufficientBalance)
                        {
                            goto case 0;
                        }
                        else
                        {
                            allendstatus = "1";

                            goto case 0;
                        }
                    }
                //上传失败
                case 6:
                    {
                        // The transfer type must equal UPLOAD_MULTI_TASK exactly, since no flag
                        // test is used here. In that case a literal text is returned; otherwise
                        // key "Status6" is used.
                        if (data.TransferType == TransferType.UPLOAD_MULTI_TASK)
                        {
                            return "上传失败";
                        }
                        goto case 0;
                    }
                default:
                    {
                        // Any status without a case gets the unknown-status text followed by the
                        // raw number.
                        return LanguageS.GetConstText("TaskList.StatusUnknow") + data.Status.ToString();
                    }
            }

        }
    }

    public class StatusIsCanRenderPauseConverter2 : MConverterBasic<RenderTaskVM, bool>
    {
        public override bool Convert(RenderTaskVM data)
        {
            // Pausing is offered only while rendering (Status 1), with fewer than 3 suspends so
            // far, and when the task was created less than 7 days ago by local time.
            if (data.Status == 1)
            {
                if (data.suspendtimes < 3 && (DateTime.Now - data.CreateTime.GetDateTime()) < TimeSpan.FromDays(7))
                    return true;
            }
            return false;
        }
    }

    public class RenderContinueTooltipTextConverter : MConverterBasic<RenderTaskVM, string>
    {
        public override string Convert(RenderTaskVM data)
        {
            if (data.Status == 1)
            {
                // Shows how many pauses remain. For example, suspendtimes 1 gives 2 remaining.
                if (data.suspendtimes < 3)
                    return string.Format("暂停渲染[剩余{0}次]", 3 - data.suspendtimes);

                // The count is checked before the age, so a task that has used 3 pauses and is
                // older than 7 days shows the timeout text.
                if ((DateTime.Now - data.CreateTime.GetDateTime()) > TimeSpan.FromDays(7))
                    return "无法暂停渲染[超时]";
                return "无法暂停渲染[超次数]";
            }
            return "无法暂停渲染[未在渲染中]";
        }
    }

    /// <summary>
    /// Reads values by position: index 0 is the status number, index 5 is the self-paused flag and
    /// index 6 is the TransferType. The order of the bindings must match these positions.
    /// </summary>
    public class RenderStatus2ShowTextForcegroundConverter2 : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // When the self-paused flag is true, it overrides the colour chosen for any status.
            if (values[5] is bool && (bool)values[5]) //是否是自己暂停的
                return WebColor2SolidColorBrush.FromWebColorToBrush("#C62B2B");

            // Skips the int cast while the status binding has not produced a value yet.
            if (values[0] != DependencyProperty.UnsetValue)
            {
                switch ((int)values[0])
                {
                    case 2:
                        return WebColor2SolidColorBrush.FromWebColorToBrush("#50A734");
                    case 3:
                        return WebColor2SolidColorBrush.FromWebColorToBrush("#26A8E3");
                    case 4:
                        return WebColor2SolidColorBrush.FromWebColorToBrush("#F4644D");
                    case 6:
                        // For status 6, the colour depends on an exact match with
                        // UPLOAD_MULTI_TASK, the same test used by the status text.
                        if ((TransferType)values[6] == TransferType.UPLOAD_MULTI_TASK)
                            return WebColor2SolidColorBrush.FromWebColorToBrush("#F4644D");
                        else
                            return WebColor2SolidColorBrush.FromWebColorToBrush("#B88538");
                    default:
                        break;
                }
            }

            // Statuses without a colour of their own, and an unset status, fall back to white.
            return Brushes.White;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; any write-back from the view throws.
            throw new NotSupportedException();
        }
    }

}
