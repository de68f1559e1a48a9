using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// Pacing of the block transfers (the speed limits of the data centers), the tasks whose
    /// transfers the user stopped or deleted, and the transfer state shown in the task list.
    /// </summary>
    public static class TransferProcessService
    {
        /// <summary>
        /// Speed text of a task whose upload waits in the queue.
        /// </summary>
        public const string ConstUploadWaitingText = "上传排队中";

        /// <summary>
        /// Speed text of a task whose download waits in the queue.
        /// </summary>
        public const string ConstDownloadWaitingText = "下载排队中";

        /// <summary>
        /// Records of the finished transfers (their blocks and times).
        /// </summary>
        public static IRecorder Transfer { get { return LoggerRecorder.GetRecorder(); } }

        private static readonly object locker = new object();

        /// <summary>
        /// Task id → the transfers the task had when the user stopped it. The stop holds while any
        /// of them is still in TransferItemBase.TransferItemList.
        /// </summary>
        private static readonly Dictionary<long, List<TransferItemBase>> stopTasks = new Dictionary<long, List<TransferItemBase>>();

        private static readonly HashSet<long> deleteTaskIds = new HashSet<long>();

        private static readonly HashSet<long> downloadingTaskIds = new HashSet<long>();

        private static List<ITransferTaskVM> taskList = new List<ITransferTaskVM>();

        private static Timer refreshTimer;

        private static readonly object limitLocker = new object();
        private static Dictionary<string, List<TransferLimitConfigItemModel>> limitConfig;
        private static DateTime limitConfigLoadTime;

        static TransferProcessService()
        {
            TransferItemBase.Static_StatusChanged += (s, e) => RefreshTaskList();
            TransferItemBase.Static_NewTransferTask += (s, e) => RefreshTaskList();
        }

        #region speed limit

        /// <summary>
        /// The speed limit in MB/s for transfers of the data center in that direction now; 0 is
        /// no limit. The limits are the service's static "/transferlimitconfig.json"
        /// ({"upload":[...],"download":[...]} of TransferLimitConfigItemModel, read on first use and
        /// again after ten minutes; the last one read holds). Of the enabled rules for the data
        /// center (all data centers when a rule lists none) whose time window holds now, the lowest
        /// speed applies.
        /// </summary>
        public static int GetTransferSpeed(int dc, bool upload = false)
        {
            var config = LimitConfig;
            if (config == null || !config.TryGetValue(upload ? "upload" : "download", out var rules) || rules == null)
            {
                return 0;
            }
            return GetTransferSpeed(rules, dc, DateTime.Now);
        }

        internal static int GetTransferSpeed(List<TransferLimitConfigItemModel> rules, int dc, DateTime now)
        {
            int kb = 0;
            foreach (var rule in rules)
            {
                if (rule == null || !rule.Status || rule.Speed <= 0)
                {
                    continue;
                }
                if (rule.DataCenters != null && !rule.DataCenters.Contains(dc))
                {
                    continue;
                }
                if (!RuleHoldsAt(rule, now))
                {
                    continue;
                }
                if (kb == 0 || rule.Speed < kb)
                {
                    kb = rule.Speed;
                }
            }
            // Speed is in KB: 2048 gives 2 MB/s; a limit under 1 MB/s counts as 1.
            return kb == 0 ? 0 : Math.Max(1, kb / 1024);
        }

        /// <summary>
        /// Type 2 compares the weekday (1 Monday … 7 Sunday) and type 3 the month with Begin..End;
        /// any other type the minute of the day. Both ends count; Begin after End wraps around
        /// (e.g. 1320..360 is 22:00 to 06:00). Weeks and Months, when set, must hold the day too.
        /// </summary>
        private static bool RuleHoldsAt(TransferLimitConfigItemModel rule, DateTime now)
        {
            int weekday = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek;
            if (rule.Weeks != null && !rule.Weeks.Contains(weekday))
            {
                return false;
            }
            if (rule.Months != null && !rule.Months.Contains(now.Month))
            {
                return false;
            }
            int value = rule.Type == 2 ? weekday : rule.Type == 3 ? now.Month : now.Hour * 60 + now.Minute;
            if (rule.Begin <= rule.End)
            {
                return value >= rule.Begin && value <= rule.End;
            }
            return value >= rule.Begin || value <= rule.End;
        }

        private static Dictionary<string, List<TransferLimitConfigItemModel>> LimitConfig
        {
            get
            {
                lock (limitLocker)
                {
                    if (DateTime.Now - limitConfigLoadTime > TimeSpan.FromMinutes(10))
                    {
                        var item = new ApiBasicItemResultData<Dictionary<string, List<TransferLimitConfigItemModel>>>
                        {
                            Url = "/transferlimitconfig.json",
                            IsGnore404 = true,
                            IsGnoreWebException = true
                        };
                        item.Errored += (s, e) => { };
                        item.Exception += (s, e) => { };
                        item.StartSync();
                        limitConfigLoadTime = DateTime.Now;
                        if (item.Result != null && item.Result.IsSuccess() && item.Result.Data != null)
                        {
                            limitConfig = item.Result.Data;
                        }
                    }
                    return limitConfig;
                }
            }
        }

        /// <summary>
        /// Called after each chunk a transfer thread wrote or read (cate 0 upload, 1 download):
        /// sleeps so that the thread, timed by sw since the chunk began, moves len bytes no faster
        /// than its share of speed (MB/s) among threadCount threads. No sleep when speed is 0 or
        /// less.
        /// </summary>
        public static void TransferSleep(int cate, int speed, int threadCount, Stopwatch sw, int len)
        {
            if (speed <= 0 || len <= 0)
            {
                return;
            }
            double bytesPerMs = speed * 1024.0 * 1024.0 / Math.Max(1, threadCount) / 1000.0;
            double wait = len / bytesPerMs - sw.Elapsed.TotalMilliseconds;
            if (wait >= 1)
            {
                Thread.Sleep((int)wait);
            }
        }

        #endregion

        #region stopped and deleted tasks

        /// <summary>
        /// The user stopped the task: it no longer counts as downloading, its waiting downloads are
        /// dropped, its paused transfers stopped, and its running transfers end before their next
        /// blocks (CanNextUpload and CanNextDownload answer false while they last). Transfers
        /// started after those are gone run again.
        /// </summary>
        public static void AddStopTaskId(long id)
        {
            TransferItemBase.RemoveTransferTaskFromIdDownload(id);
            List<TransferItemBase> transfers;
            lock (TransferItemBase.TransferItemList)
            {
                transfers = TransferItemBase.TransferItemList.Where(m => m.TaskIdList != null && m.TaskIdList.Contains(id)).ToList();
            }
            lock (locker)
            {
                stopTasks[id] = transfers;
                downloadingTaskIds.Remove(id);
            }
            foreach (var transfer in transfers.Where(m => m.Status == TransferStatus.Paused))
            {
                transfer.Stop();
            }
        }

        public static void AddStopTaskId(IEnumerable<long> ids)
        {
            foreach (var id in ids)
            {
                AddStopTaskId(id);
            }
        }

        /// <summary>
        /// The task was deleted: none of its transfers goes on.
        /// </summary>
        public static void AddDeleteTaskId(long id)
        {
            lock (locker)
            {
                deleteTaskIds.Add(id);
            }
        }

        /// <summary>
        /// An upload carries the package of one or more tasks: it goes on while one of them is
        /// neither deleted nor stopped.
        /// </summary>
        public static bool CanNextUpload(List<long> taskIds)
        {
            return taskIds.Any(IsTaskLive);
        }

        /// <summary>
        /// A download goes on while none of its tasks is deleted or stopped.
        /// </summary>
        public static bool CanNextDownload(List<long> taskIds)
        {
            return taskIds.All(IsTaskLive);
        }

        private static bool IsTaskLive(long id)
        {
            lock (locker)
            {
                if (deleteTaskIds.Contains(id))
                {
                    return false;
                }
            }
            return !TaskInPaused(id);
        }

        /// <summary>
        /// True while the user's stop of the task holds, i.e. one of the transfers it had then is
        /// still listed; a download of it then stays paused instead of starting.
        /// </summary>
        public static bool TaskInPaused(long id)
        {
            List<TransferItemBase> transfers;
            lock (locker)
            {
                if (!stopTasks.TryGetValue(id, out transfers))
                {
                    return false;
                }
            }
            bool holds;
            lock (TransferItemBase.TransferItemList)
            {
                holds = transfers.Any(m => TransferItemBase.TransferItemList.Contains(m));
            }
            if (!holds)
            {
                lock (locker)
                {
                    if (stopTasks.TryGetValue(id, out var current) && current == transfers)
                    {
                        stopTasks.Remove(id);
                    }
                }
            }
            return holds;
        }

        public static void AddTaskDownloading(long id)
        {
            lock (locker)
            {
                downloadingTaskIds.Add(id);
            }
        }

        public static void RemoveTaskDownloading(long id)
        {
            lock (locker)
            {
                downloadingTaskIds.Remove(id);
            }
        }

        #endregion

        #region task list

        /// <summary>
        /// The task list now shows these tasks: their transfer state (IsTransferingItem,
        /// TransferType, Speed, Process, IsUploadStatus, IsDownloading) is kept up to date from the
        /// transfers, on each transfer's status change and every second.
        /// </summary>
        public static void ChangeTaskList(IEnumerable<ITransferTaskVM> list)
        {
            lock (locker)
            {
                taskList = list?.ToList() ?? new List<ITransferTaskVM>();
                if (refreshTimer == null)
                {
                    refreshTimer = new Timer(s => RefreshTaskList(), null, 1000, 1000);
                }
            }
            RefreshTaskList();
        }

        private static void RefreshTaskList()
        {
            List<ITransferTaskVM> vms;
            HashSet<long> downloading;
            lock (locker)
            {
                vms = taskList;
                downloading = new HashSet<long>(downloadingTaskIds);
            }
            if (vms.Count == 0)
            {
                return;
            }
            try
            {
                List<TransferItemBase> transfers;
                lock (TransferItemBase.TransferItemList)
                {
                    transfers = TransferItemBase.TransferItemList.ToList();
                }
                foreach (var vm in vms)
                {
                    RefreshTask(vm, transfers, downloading);
                }
            }
            catch (Exception ex)
            {
                Logger.Error.LogFastV("transfer state to task list error:", ex.ToString());
            }
        }

        /// <summary>
        /// A running transfer of the task shows its speed and progress (a download's progress is
        /// over all DownloadFileCount files, the files no longer listed counting as done); else a
        /// waiting one shows the waiting text; else Speed is null.
        /// </summary>
        private static void RefreshTask(ITransferTaskVM vm, List<TransferItemBase> transfers, HashSet<long> downloading)
        {
            var mine = transfers.Where(m => m.TaskIdList != null && m.TaskIdList.Contains(vm.Id)).ToList();
            var running = mine.FirstOrDefault(m => IsRunning(m.Status));
            var waiting = mine.FirstOrDefault(m => m.Status == TransferStatus.Waiting);
            if (running != null)
            {
                vm.IsTransferingItem = true;
                vm.TransferType = IsUpload(running.Cate) ? TransferType.Upload : running.Cate;
                vm.Speed = running.Speed.ToShowSizeText_b() + "/s";
                vm.Process = IsUpload(running.Cate) ? ProcessOf(running) : DownloadProcess(vm, mine);
            }
            else if (waiting != null)
            {
                vm.IsTransferingItem = false;
                vm.TransferType = IsUpload(waiting.Cate) ? TransferType.Upload : waiting.Cate;
                vm.Speed = IsUpload(waiting.Cate) ? ConstUploadWaitingText : ConstDownloadWaitingText;
            }
            else
            {
                vm.IsTransferingItem = false;
                vm.Speed = null;
            }
            vm.IsUploadStatus = mine.Any(m => IsUpload(m.Cate));
            vm.IsDownloading = downloading.Contains(vm.Id);
        }

        private static double DownloadProcess(ITransferTaskVM vm, List<TransferItemBase> mine)
        {
            var downloads = mine.Where(m => !IsUpload(m.Cate)).ToList();
            if (vm.DownloadFileCount <= 0)
            {
                return downloads.Count == 0 ? 0 : downloads.Average(ProcessOf);
            }
            int done = Math.Max(0, vm.DownloadFileCount - downloads.Count);
            double sum = done * 100.0 + downloads.Sum(ProcessOf);
            return Math.Min(100.0, sum / vm.DownloadFileCount);
        }

        private static double ProcessOf(TransferItemBase transfer)
        {
            double process = transfer.Process;
            return double.IsNaN(process) || double.IsInfinity(process) ? 0 : process;
        }

        private static bool IsRunning(TransferStatus status)
        {
            return status == TransferStatus.Startuping || status == TransferStatus.Transfering || status == TransferStatus.Verifying
                || status == TransferStatus.ReTransferring || status == TransferStatus.Completing;
        }

        private static bool IsUpload(TransferType cate)
        {
            return cate == TransferType.Upload || cate == TransferType.UploadQuic;
        }

        #endregion
    }
}
