using GARLEZO.Basic.Services.WebApis;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// A transfer of one file as a web call (the upload of a task's package, the download of a
    /// frame or of a zip): the list the transfer screens show, its progress and status events,
    /// pausing and removing. The file itself is moved by the subclasses.
    /// </summary>
    public class TransferItem : ApiBasicItem<ApiResultBasic>
    {
        /// <summary>
        /// The transfers announced by NewTaskCreated and not yet completed; lock it to walk it.
        /// </summary>
        public static List<TransferItem> TransferItemList { get; } = new List<TransferItem>();

        /// <summary>
        /// Set on logout: no transfer starts until the next login clears it.
        /// </summary>
        public static bool IsAllPausing { get; set; }

        public static event EventHandler NewTransferTask;

        /// <summary>
        /// A transfer was paused or started again.
        /// </summary>
        public static event EventHandler StatusChanged;

        public static event EventHandler JoinToWaittingList;

        /// <summary>
        /// Progress from 0 to 1.
        /// </summary>
        public event EventHandler<double> ProcessChanged;

        public string TaskId { get; set; }

        public long FileSize { get; set; }

        public bool IsTransfing { get; set; }

        /// <summary>
        /// Bytes per second.
        /// </summary>
        public double Speed { get; set; }

        public string TaskShowFileName { get; set; }

        /// <summary>
        /// Progress from 0 to 1, as last reported.
        /// </summary>
        public double Process { get; set; }

        /// <summary>
        /// The server is putting the transferred file in place.
        /// </summary>
        public bool IsCompleting { get; set; }

        /// <summary>
        /// The transfer was removed: it ends without keeping its progress.
        /// </summary>
        public bool MustDelete { get; set; }

        public override void Start()
        {
            if (IsAllPausing)
            {
                return;
            }
            base.Start();
        }

        /// <summary>
        /// Stops moving data; the running call ends at its next block and reports the status.
        /// </summary>
        public void Pause()
        {
            IsTransfing = false;
        }

        /// <summary>
        /// Removes the transfer: it stops and forgets its progress.
        /// </summary>
        public virtual void DelTask()
        {
            MustDelete = true;
            IsTransfing = false;
            RemoveTransferConfig();
        }

        /// <summary>
        /// An ended transfer leaves the list; one that ran to its end or was removed also forgets
        /// its progress (a paused one keeps it, to go on later).
        /// </summary>
        public override void DoComplate(ApiEventArgs<ApiResultBasic> result)
        {
            lock (TransferItemList)
            {
                TransferItemList.Remove(this);
            }
            if (IsTransfing || MustDelete)
            {
                RemoveTransferConfig();
            }
            IsTransfing = false;
            base.DoComplate(result);
        }

        protected void ProcessChange(double process)
        {
            Process = process;
            ProcessChanged?.Invoke(this, process);
        }

        protected void StatusChange()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Puts the transfer in the list (once) and announces it.
        /// </summary>
        protected void NewTaskCreated()
        {
            lock (TransferItemList)
            {
                if (!TransferItemList.Contains(this))
                {
                    TransferItemList.Add(this);
                }
            }
            NewTransferTask?.Invoke(this, EventArgs.Empty);
        }

        protected void JoinThisToWaittingList()
        {
            JoinToWaittingList?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the progress so the transfer can go on after a restart of the client.
        /// </summary>
        protected virtual void SaveTransferConfig()
        {
        }

        protected virtual void RemoveTransferConfig()
        {
        }

        /// <summary>
        /// On logout: stops every running transfer and empties the list.
        /// </summary>
        public static void LogoutToPaused()
        {
            IsAllPausing = true;
            lock (TransferItemList)
            {
                foreach (var item in TransferItemList)
                {
                    if (item.IsTransfing)
                    {
                        item.Pause();
                    }
                }
                TransferItemList.Clear();
            }
        }
    }
}
