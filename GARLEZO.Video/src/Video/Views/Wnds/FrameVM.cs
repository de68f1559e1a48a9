/*
 * Holds one frame row of data: IDs, timing strings, cost, status codes, download state and row
 * display flags. Properties with a private backing field store through VmBase.Set and pass their
 * own name as a string, which is the name the notification goes out under. The auto-properties
 * raise no notification, so a bound view shows a later change to them only if it reads them again.
 */
using GARLEZO.Basic.ViewModels;
using GARLEZO.Basic.Views;
using GARLEZO.Renders.WebItems.Tasks;
using System.Collections.Generic;

namespace GARLEZO.Video.Views.Wnds
{
    /// <summary>
    /// Implements IFrameVM and IDataTableItem on top of VmBase, which supplies the Set helper that
    /// the notifying setters use.
    /// </summary>
    public class FrameVM : VmBase, IFrameVM, IDataTableItem
    {

        public long Id { get; set; }

        public string FrameName { get; set; }

        public int FrameIndex { get; set; }

        public int Server { get; set; }

        public string BeginTime
        {
            get
            {
                return _BeginTime_private;
            }
            set
            {
                // The literal must equal the property name. If the property is renamed and the
                // string is not, notifications go out under the old name and views bound to
                // BeginTime stop refreshing.
                Set(ref _BeginTime_private, value, "BeginTime");
            }
        }
        private string _BeginTime_private;


        public string EndTime
        {
            get
            {
                return _EndTime_private;
            }
            set
            {
                Set(ref _EndTime_private, value, "EndTime");
            }
        }
        private string _EndTime_private;


        public string LightBeginTime
        {
            get
            {
                return _LightBeginTime_private;
            }
            set
            {
                Set(ref _LightBeginTime_private, value, "LightBeginTime");
            }
        }
        private string _LightBeginTime_private;


        public string LightEndTime
        {
            get
            {
                return _LightEndTime_private;
            }
            set
            {
                Set(ref _LightEndTime_private, value, "LightEndTime");
            }
        }
        private string _LightEndTime_private;


        /// <summary>
        /// Unlike UsedTime, this string has no backing field and no notification, so changes made
        /// after binding are not announced.
        /// </summary>
        public string UseRenderTime { get; set; }


        public long UsedTime
        {
            get
            {
                return _UsedTime_private;
            }
            set
            {
                Set(ref _UsedTime_private, value, "UsedTime");
            }
        }
        private long _UsedTime_private;


        public double Gross
        {
            get
            {
                return _Gross_private;
            }
            set
            {
                Set(ref _Gross_private, value, "Gross");
            }
        }
        private double _Gross_private;


        public int Status
        {
            get
            {
                return _Status_private;
            }
            set
            {
                Set(ref _Status_private, value, "Status");
            }
        }
        private int _Status_private;


        /// <summary>
        /// Notifications are raised under "DownloadStatus". IsDownloaded is a separate
        /// auto-property that raises no notification.
        /// </summary>
        public string DownloadStatus
        {
            get
            {
                return _DownloadStatus_private;
            }
            set
            {
                Set(ref _DownloadStatus_private, value, "DownloadStatus");
            }
        }
        private string _DownloadStatus_private;


        public bool IsDownloaded { get; set; }

        public int Memory
        {
            get
            {
                return _Memory_private;
            }
            set
            {
                Set(ref _Memory_private, value, "Memory");
            }
        }
        private int _Memory_private;


        /// <summary>
        /// LightJobFrame is plain, while LightJobStatus beside it notifies, so only the status
        /// updates in place.
        /// </summary>
        public int LightJobFrame { get; set; }

        public int LightJobStatus
        {
            get
            {
                return _LightJobStatus_private;
            }
            set
            {
                Set(ref _LightJobStatus_private, value, "LightJobStatus");
            }
        }
        private int _LightJobStatus_private;


        /// <summary>
        /// None of these IDs, nor the data center, download directory or file list, raise a change
        /// notification, so replacing FileList, for example, does not tell a bound view.
        /// </summary>
        public long DLTaskId { get; set; }


        public long DLLightTaskId { get; set; }


        public long TaskId { get; set; }


        public int DataCenter { get; set; }


        public string DownloadDir { get; set; }


        /// <summary>
        /// FileList is not created here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<FrameFileModel> FileList { get; set; }

        /// <summary>
        /// IsMouseOver, IsLineSelected and RowIndex describe the row in the view rather than the
        /// frame. Each one notifies, so bound hover, selection and numbering update when they
        /// change.
        /// </summary>
        public bool IsMouseOver
        {

            get
            {
                return _IsMouseOver_private;
            }
            set
            {
                Set(ref _IsMouseOver_private, value, "IsMouseOver");

            }
        }
        private bool _IsMouseOver_private;


        public bool IsLineSelected
        {
            get
            {
                return _IsLineSelected_private;
            }
            set
            {
                Set(ref _IsLineSelected_private, value, "IsLineSelected");
            }
        }
        private bool _IsLineSelected_private;


        public int RowIndex
        {
            get
            {
                return _RowIndex_private;
            }
            set
            {
                Set(ref _RowIndex_private, value, "RowIndex");
            }
        }
        private int _RowIndex_private;
    }
}
