/*
 * View-model state for task rows and transfer progress. TaskVMBasic mirrors a render task's
 * fields; the ones backed by private fields are written through Set, while plain auto-properties
 * bypass it. TransferVMBasic turns a raw percentage and speed samples into display strings. It
 * consults its TransferItem for the finishing and post-transfer phases and publishes its privately
 * set strings with RefreshProperty. ZipEventArgsBasic is the abstract zip-progress payload; it
 * gives each instance a fresh GUID and leaves progress and completion encoding to subclasses.
 */
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Renders.WebItems.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace GARLEZO.Renders.Models.Tasks
{
    public class TaskVMBasic : CanSelectedVM, ITransferTaskVM
    {
        public long Id { get; set; }
        public string ShowId { get; set; }
        public string JobId { get; set; }
        public int Server { get; set; }

        private int _Mode_private;
        /// <summary>
        /// 任务模式：0:单机模式 4:抢机模式
        /// </summary>
        public int Mode { get => _Mode_private; set => Set(ref _Mode_private, value); }
        public string Note { get; set; }
        public string TaskName { get; set; }
        private bool _Refunded_private;
        /// <summary>
        /// 任务退款
        /// </summary>
        public bool Refunded { get => _Refunded_private; set => Set(ref _Refunded_private, value); }
        public Dictionary<string, string> Properties { get; set; }
        public Dictionary<string, string> Plugins { get; set; }
        private int _Priority_private;
        /// <summary>
        /// 优先级
        /// </summary>
        public int Priority { get => _Priority_private; set => Set(ref _Priority_private, value); }
        public bool IsNightMode { get; set; }
        public List<string> Flags { get; set; }
        public string Camera { get; set; }
        public string Take { get; set; }
        public string Layer { get; set; }
        public long Owner { get; set; }
        /// <summary>
        /// Company the task belongs to; 0 for none.
        /// </summary>
        public long CompanyId { get; set; }
        public bool Is360Camera { get; set; }
        public string OutputFilename { get; set; }
        public List<RenderOutputFileModel> FileList { get; set; }
        public RenderOutputFileModel OutputZipFile { get; set; }


        public long CreateTime { get; set; }
        public long StartTime { get; set; }
        public string PostTime { get; set; }
        public string CompletedTime { get; set; }
        public long ComplatedTimeValue { get; set; }
        public long samplejobcompletedtime { get; set; }
        public long samplejobtimethreadtotal { get; set; }

        public int DataCenter { get; set; }


        public long ZipFileSize { get; set; }
        /// <summary>
        /// Recomputed on every read from ZipFileSize; because ZipFileSize is an auto-property,
        /// changing it does not go through Set.
        /// </summary>
        public string ZipFileSizeShow => ZipFileSize.ToShowSizeText();
        private int _Status_private;

        /// <summary>
        /// 状态 -1.验证中 3.等待中 5.准备渲染 7.正在渲染 11.已取消 13.已完成 14.已失败 15.已解压 25.正在解压 32.等待被机 35.正在排队
        /// </summary>
        public int Status { get => _Status_private; set => Set(ref _Status_private, value); }
        private double _Money_private;
        public double Money { get => _Money_private; set => Set(ref _Money_private, value); }
        private string _SMoney_private;
        public string SMoney { get => _SMoney_private; set => Set(ref _SMoney_private, value); }
        private string _RenderTime_private;
        public string RenderTime { get => _RenderTime_private; set => Set(ref _RenderTime_private, value); }
        private string _RenderMode_private;
        public string RenderMode { get => _RenderMode_private; set => Set(ref _RenderMode_private, value); }
        private double private_RenderCard;
        /// <summary>
        /// Setting a non-zero amount also flags UsedRenderCoupon, and zero clears it; for example,
        /// 12.5 makes it true and 0 makes it false.
        /// </summary>
        public double RenderCard
        {
            set
            {
                // Runs on every assignment, so writing RenderCard always re-derives the coupon
                // flag from it.
                UsedRenderCoupon = value != 0;
                Set(ref private_RenderCard, value);
            }
            get
            {
                return private_RenderCard;
            }
        }
        private bool _UsedRenderCoupon_private;
        public bool UsedRenderCoupon { get => _UsedRenderCoupon_private; set => Set(ref _UsedRenderCoupon_private, value); }
        public bool Mode12Free { get; set; }
        private int _UserStop_private;
        /// <summary>
        /// 停止模式( 0 不停 1 所有帧完成停止 2 当前帧完成停止  3 仅保留最后一张图停止 )
        /// </summary>
        public int UserStopValue { get => _UserStop_private; set => Set(ref _UserStop_private, value); }
        private bool _UserStopped_private;
        public bool UserStopped
        {
            get { return _UserStopped_private; }
            set { Set(ref _UserStopped_private, value); }
        }
        private bool _StoppedSaveImage_private;
        public bool StoppedSaveImage { get => _StoppedSaveImage_private; set => Set(ref _StoppedSaveImage_private, value); }
        private double _UploadProcess_private;
        public double UploadProcess { get => _UploadProcess_private; set => Set(ref _UploadProcess_private, value); }
        private double _DownloadProcess_private;
        public double DownloadProcess { get => _DownloadProcess_private; set => Set(ref _DownloadProcess_private, value); }
        private double _Process_private;
        public double Process { get => _Process_private; set => Set(ref _Process_private, value); }
        private string _DownloadStatus_private;
        public string DownloadStatus { get => _DownloadStatus_private; set => Set(ref _DownloadStatus_private, value); }
        private string _Speed_private;
        public string Speed { get => _Speed_private; set => Set(ref _Speed_private, value); }
        private bool _IsUploadStatus_private;
        public bool IsUploadStatus { get => _IsUploadStatus_private; set => Set(ref _IsUploadStatus_private, value); }
        private bool _IsDownloading_private;
        public bool IsDownloading { get => _IsDownloading_private; set => Set(ref _IsDownloading_private, value); }
        private bool _IsTransferingItem_private;
        public bool IsTransferingItem
        {
            get
            {
                return _IsTransferingItem_private;
            }
            set
            {
                Set(ref _IsTransferingItem_private, value);
                // Called after Set on every assignment so subclasses can react to the transferring
                // flag; the base version does nothing.
                OnIsTransferingItemChanged();
            }
        }
        /// <summary>
        /// Virtual hook with an empty body; override it to respond to IsTransferingItem changes.
        /// </summary>
        protected virtual void OnIsTransferingItemChanged()
        {

        }
        private double _TransferSpeed_private;
        public double TransferSpeed { get => _TransferSpeed_private; set => Set(ref _TransferSpeed_private, value); }
        private TransferType _TransferType_private;
        public TransferType TransferType { get => _TransferType_private; set => Set(ref _TransferType_private, value); }
        public int DownloadFileCount { get; set; }
    }

    /// <summary>
    /// 传输进度条模型
    /// </summary>
    public class TransferVMBasic : VmBase
    {
        public string Id { set; get; }

        /// <summary>
        /// NaN means no progress has been reported yet, which shows the waiting text.
        /// </summary>
        private double _Process_private = double.NaN;
        public double Process
        {
            get => _Process_private;
            set
            {
                Set(ref _Process_private, value);
                // Runs after every assignment so that ProcessText follows Process. ProcessText has
                // no Set-backed setter, so without this call its text would go stale.
                UpdateProcessText();
            }
        }

        public string ProcessText { private set; get; }
        private const int SSCount = 5;
        /// <summary>
        /// Chooses the label in this order. NaN shows the waiting text. With a Transfer present, a
        /// completing transfer adds a finishing suffix and an idle transfer above 95 percent adds a
        /// processing suffix. Otherwise only the number is shown. The "0.##" format keeps at most
        /// two decimals and drops trailing zeros: 96.456 on an idle transfer gives "96.46% 处理中...",
        /// and 50 gives "50%".
        /// </summary>
        private void UpdateProcessText()
        {
            if (double.IsNaN(_Process_private))
            {
                ProcessText = LanguageS.GetConstText("TransferList.ProcessWaitting");
            }
            else if (Transfer != null)
            {
                if (Transfer.IsCompleting)
                {
                    ProcessText = _Process_private.ToString("0.##") + "% 完成中...";
                }
                else if (!Transfer.IsTransfing && _Process_private > 95)
                {
                    // The value must exceed 95, so exactly 95 on an idle transfer shows the plain
                    // percentage.
                    ProcessText = _Process_private.ToString("0.##") + "% 处理中...";
                }
                else
                {
                    ProcessText = _Process_private.ToString("0.##") + "%";
                }
            }
            else
            {
                ProcessText = _Process_private.ToString("0.##") + "%";
            }
            // ProcessText has a plain private setter, so this explicit refresh is what publishes
            // the change.
            RefreshProperty(nameof(ProcessText));
        }

        /// <summary>
        /// Re-evaluates the label without changing Process, for example after Transfer's completing
        /// or transferring state has moved.
        /// </summary>
        public void RefreshStatus()
        {
            UpdateProcessText();
        }

        /// <summary>
        /// Rolling window of recent speed samples that are averaged for display.
        /// </summary>
        private List<double> speedlist = new List<double>();
        /// <summary>
        /// Effectively write-only, since setting it updates Speed. NaN maps to the expired-task
        /// text, infinity to the deleted-task text and zero to "-". Any other value joins the
        /// window, and Speed becomes the window average formatted per second.
        /// </summary>
        public double SpeedValue
        {
            get
            {
                return 0;
            }
            set
            {
                // The list is trimmed before adding, so the window holds at most SSCount + 1 = 6
                // samples. The trim also runs for NaN, infinity and zero, which shrink the window
                // without adding to it. For example, samples 1000 and 3000 average to 2000 before
                // formatting.
                if (speedlist.Count > SSCount)
                {
                    speedlist.RemoveAt(0);
                }

                if (double.IsNaN(value))
                {
                    Speed = LanguageS.GetConstText("TransferList.TaskExp");
                }
                else if (double.IsInfinity(value))
                {
                    Speed = LanguageS.GetConstText("TransferList.TaskDeleted");
                }
                else if (value == 0)
                {
                    Speed = "-";
                }
                else
                {
                    speedlist.Add(value);
                    Speed = speedlist.Average().ToShowSizeText_b() + "/s";
                }
                RefreshProperty(nameof(Speed));
            }
        }

        public string Speed { private set; get; }
        public TransferItem Transfer { set; get; }
        private bool _IsTransfing_private;
        public bool IsTransfing { get => _IsTransfing_private; set => Set(ref _IsTransfing_private, value); }

        /// <summary>
        /// Process is assigned before Transfer, so the first UpdateProcessText takes the NaN branch
        /// and sets the waiting text without touching Transfer.
        /// </summary>
        public TransferVMBasic(string id, TransferItem transfer, bool istranf)
        {
            Id = id;
            Process = double.NaN;
            Speed = "-";
            Transfer = transfer;
            IsTransfing = istranf;
        }

    }

    public abstract class ZipEventArgsBasic : System.EventArgs
    {
        /// <summary>
        /// Subclasses choose the units and the completion marker; ZipEventArgs and ZipEventArgs2
        /// each use a different one.
        /// </summary>
        public abstract double ProcessValue { get; }
        public abstract bool Completed { get; }
        public abstract void SetCompleted();

        public string TaskName { set; get; }
        public string GUID { set; get; }
        public ZipEventArgsBasic()
        {
            // Each payload gets its own GUID at construction, so two events for the same TaskName
            // stay distinguishable.
            GUID = System.Guid.NewGuid().ToString();
        }
        public bool IsStoped { get; set; }
    }
}
