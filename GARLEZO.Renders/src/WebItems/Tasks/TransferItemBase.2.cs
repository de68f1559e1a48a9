using SolreRa.Shared.Recorder;
using GARLEZO.Basic;
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Shared.Models.Commons;
using GARLEZO.Renders.Models.Optionals;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Profiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Abstract base for the transfer kinds; subclasses supply the block size (GetNextBlockSize),
    /// the worker type (BuildCurrentTransferItem) and the startup step (DoTest) that runs after
    /// admission.
    /// </summary>
    public abstract class TransferItemBase
    {
        /// <summary>
        /// When true, StatusChange leaves out waiting items that share this item's first task id
        /// when it picks the next item to start; StatusChange sets it back to false after each use.
        /// </summary>
        internal bool DoHandleAll = false;
        /// <summary>
        /// Tags log lines with the construction counter, for example "[ci:7]" for the eighth item
        /// created.
        /// </summary>
        internal string CIndexShow()
        {
            return string.Format("[ci:{0}]", cindex);
        }
        /// <summary>
        /// Taken from the static tib_index inside the constructor's list lock, so items are
        /// numbered in the order they are created.
        /// </summary>
        protected int cindex=0;
        /// <summary>
        /// Highest percentage Process has reported. It is not raised while IsReTransferring is set,
        /// so re-queued blocks do not make the bar jump back.
        /// </summary>
        double _maxProgress = 0;
        public double Speed { get; private set; }
        public bool IsReTransferring { get; private set; }

        /// <summary>
        /// Percentage of bytes done, computed from CalcCompletedBlockProcess; e.g. FileSize 1000,
        /// 400 bytes in finished blocks and 150 bytes in flight give 55. It never goes below an
        /// earlier reading, stays at most 95 during Verifying and ReTransferring, and reads 100
        /// only once the status is Completed.
        /// </summary>
        public double Process
        {
            get
            {
                var p = (CalcCompletedBlockProcess() * 100d / FileSize);
                if (p > _maxProgress && !this.IsReTransferring)
                {
                    _maxProgress = p;
                }
                switch (this.Status)
                {
                    case TransferStatus.Verifying:
                        return Math.Min(_maxProgress,95);
                    case TransferStatus.ReTransferring:
                        return Math.Min(_maxProgress, 95);
                    case TransferStatus.Completed:
                        return 100;
                    default:
                        return Math.Min(_maxProgress, 100);
                }
            }
        }

        /// <summary>
        /// Largest number of items per direction (uploads, or downloads and zip downloads) that
        /// CanNewTransferItem lets be Transfering or Startuping at once; the default is 1.
        /// </summary>
        public static int TransferItemMax
        {
            get;set;
        } = 1;
        /// <summary>
        /// Set after a successful config write or when an item is loaded from a file; DoClearItem
        /// saves only items where it is still false.
        /// </summary>
        bool saved;


        /// <summary>
        /// Recomputed by CalcCompletedBlockProcess: true only when at least one worker exists and
        /// every worker reports busy.
        /// </summary>
        public bool IsBusy { get; private set; }
        public int Priority { get; set; }
        /// <summary>
        /// Milliseconds spent transferring, added up by SaveTransferConfig and stored in the config
        /// so the total carries across restarts.
        /// </summary>
        public long UsedTimespan { get; set; }

        protected virtual void OnTransferCompleted() { 
        }
        /// <summary>
        /// Bytes counted as done: ComplatedTransferPostion (sizes of finished blocks) plus each
        /// running worker's OffsetPosition. For example, 2 finished 4 MB blocks plus workers at 1
        /// MB and 3 MB give 12 MB. It also refreshes IsBusy and logs an error when the total
        /// exceeds FileSize or when the busy flags are mixed.
        /// </summary>
        protected virtual long CalcCompletedBlockProcess()
        {
            long result = 0;
            result += ComplatedTransferPostion;
            // Keyed by ThreadIndex, so a later worker with the same index overwrites an earlier
            // one.
            var threadbusydic = new Dictionary<int, bool>();
            var pinfo = "";
            lock (this)
            {
                bool isbsusy = false;
                if (this.TransferTItems.Count > 0)
                {
                    pinfo = this.TransferTItems.Count.ToString()+"complate:"+ ComplatedTransferPostion.ToString();
                    isbsusy = true;
                    foreach (var t in this.TransferTItems)
                    {
                        result += t.OffsetPosition;
                        pinfo +="," + t.BlockIndex.ToString() + ":" + t.StartPosition.ToShowSizeText() + t.BlockSize.ToShowSizeText() + ":" + t.OffsetPosition.ToString();
                        threadbusydic[t.ThreadIndex] = t.IsBusy;
                        if (!t.IsBusy)
                        {
                            isbsusy = false;
                        }
                    }
                }
                IsBusy = isbsusy;
            }
            // IsBusy is false here while some worker still reports busy, which means some workers
            // are busy and some are not; that mix is logged.
            if (!IsBusy && threadbusydic.Values.Contains(true))
            {
                System.IRecorderNoCallerEx.LogFastV(Logger.Error, "task busy info:", string.Join(",", this.TaskIdList), JsonConvert.SerializeObject(threadbusydic));
            }
            if (result > this.FileSize)
            {
                System.IRecorderNoCallerEx.LogFastV(Logger.Error, ">100%", string.Join(",", this.TaskIdList), CIndexShow(), result, this.FileSize, this.ComplatedTransferPostion, pinfo);
            }
            return result;
        }
        /// <summary>
        /// Starts as Unstart; it is changed only through the Status setter, so every real change
        /// reaches StatusChange.
        /// </summary>
        private TransferStatus _status = TransferStatus.Unstart;
        /// <summary>
        /// The setter acts only when the value differs: it logs old and new, stores the value, then
        /// runs StatusChange. Setting the same status again does nothing, so no save and no queue
        /// step happen.
        /// </summary>
        public TransferStatus Status
        {
            get
            {
                return this._status;
            }
            protected set
            {
                if (this._status != value)
                {
                    System.IRecorderHasCallerEx.LogFast(Logger.Info, "status changed", new LoggerArgs(this.StatusChangeLogOutput(value, this._status).ToArray()));
                    this._status = value;
                    this.StatusChange();
                }
            }
        }
        /// <summary>
        /// Direction and kind of transfer; it decides the config sub-folder, the service gate in
        /// TransNext and which queue group the item belongs to.
        /// </summary>
        public TransferType Cate { get; protected set; }

        /// <summary>
        /// Name of the JSON file holding this item's progress; NewTaskCreated gives it a GUID-based
        /// name when empty, and BuildFromConfigFile takes it from the loaded path.
        /// </summary>
        public string TransferConfigFilename { get; protected set; }

        public long FileSize { get; set; }
        public string Filename { get; set; }
        public TransferConfig TransferConfig { get; protected set; }
        static int tib_index=0;
        public bool FirstInThis { get; set; }
        public string TaskName { get; set; }
        public List<string> ShowIdList { get; set; }
        public string ErrorMsg { get; private set; }
        /// <summary>
        /// Backing list for TaskIdList.
        /// </summary>
        List<long> taskidlist;

        /// <summary>
        /// Holds whatever list was assigned to TaskIdList first; DoError logs it as the old task
        /// ids.
        /// </summary>
        List<long> oldtasklist;
        
        /// <summary>
        /// Only the first assignment, made while the field is still null, also fills oldtasklist;
        /// later assignments leave it unchanged.
        /// </summary>
        public List<long> TaskIdList { get { return taskidlist; } set { if (taskidlist == null) { oldtasklist = value; } taskidlist = value; } }


        public string TaskShow { get; set; }

        public int LoginIndex { get; internal set; }
        private string transferFolderName = string.Empty;
        /// <summary>
        /// Process-wide order setting, changed only by ChangeTransferOrderCate.
        /// </summary>
        public static TransferOrderCategory TransferOrderCategory { get; private set; }


        /// <summary>
        /// Values 1 to 3 are cast straight to the enum; anything else, such as 0 or 4, selects
        /// UploadFirst.
        /// </summary>
        public static void ChangeTransferOrderCate(int cate) {

            if (cate < 1 || cate > 3)
            {
                TransferOrderCategory = TransferOrderCategory.UploadFirst;
                return;
            }
            TransferOrderCategory = (TransferOrderCategory)cate;
        }

        /// <summary>
        /// Once set, SaveTransferConfig deletes the config file instead of writing it, whatever the
        /// status.
        /// </summary>
        public bool MustDelete { get; set; }

        /// <summary>
        /// Raised by StatusChange for every item's status change unless IsAllPausing is set.
        /// </summary>
        public static event EventHandler Static_StatusChanged;
        /// <summary>
        /// Raised by NewTaskCreated each time an item enters the queue as Waiting.
        /// </summary>
        public static event EventHandler Static_NewTransferTask;
        /// <summary>
        /// Raised with the item itself when a worker fails with ErrorCode 1.
        /// </summary>
        public static event EventHandler<TransferItemBase> Static_FolderAuthErrored;

        /// <summary>
        /// Number of blocks run at once; TransNext builds workers until TransferTItems reaches this
        /// count.
        /// </summary>
        public int MaxThreadCount { get; set; } = 3;
        /// <summary>
        /// Time-of-day stamp plus a random number from 0 to 999, handed to every worker this item
        /// builds.
        /// </summary>
        protected string TransferUID = DateTime.Now.ToString("HHmmssffff") + random.Next(0, 1000).ToString();
        /// <summary>
        /// Indices of blocks finished successfully; saved as CompleteBlockList and trimmed again
        /// when hash checks fail.
        /// </summary>
        protected List<int> TransferedBlockIndex = new List<int>();
        /// <summary>
        /// Byte ranges to send again, from worker timeouts or hash mismatches;
        /// BuildRealTransferApiItem serves these before any new block.
        /// </summary>
        protected List<TransferItemConfig> TimeoutBlockList = new List<TransferItemConfig>();
        /// <summary>
        /// Running workers. Reads and writes happen under lock(this) because worker callbacks
        /// arrive on other threads.
        /// </summary>
        protected List<ITransferItem> TransferTItems = new List<ITransferItem>();
        /// <summary>
        /// Start of the current timing span; SaveTransferConfig adds endtime minus begintime to
        /// UsedTimespan and then resets it.
        /// </summary>
        DateTime begintime=DateTime.MinValue;
        DateTime endtime = DateTime.MinValue;
        
        /// <summary>
        /// Passed to each worker and saved in the config.
        /// </summary>
        public int? DataCenter { get; set; }
        public event EventHandler StatusChanged;

        /// <summary>
        /// Every new item, including ones loaded from files, puts itself on the static list.
        /// </summary>
        public TransferItemBase()
        {
            this.FirstInThis = true;
            // TransferItemList returns _transferItemList itself, so locking either one uses the
            // same monitor; that is why the code mixes the two names.
            lock (TransferItemList)
            {
                this.cindex = tib_index++;
                if (_transferItemList.Count > 0)
                {
                    // A new item gets one more than the highest existing Priority; the first item
                    // keeps 0, and existing priorities 0 and 4 give 5. ConfigToTransfer may
                    // overwrite it later.
                    this.Priority = _transferItemList.Max((m) => m.Priority) + 1;
                }
                _transferItemList.Add(this);
            }
            this.RecordList = new List<TransferRecordModel>();
        }

        /// <summary>
        /// Returns the live list without copying; the code here locks it before enumerating because
        /// items are added and removed from other threads.
        /// </summary>
        public static IReadOnlyList<TransferItemBase> TransferItemList
        {
            get
            {
                return _transferItemList;
            }
        }

        /// <summary>
        /// Entry point for new and restored items; AllStart and StatusChange also call it to start
        /// items waiting in the queue.
        /// </summary>
        public virtual void Start()
        {
            // With no task ids the item is stopped and nothing else runs.
            if (this.TaskIdList.Count == 0)
            {
                this.Stop();
                return;
            }
            // NewTaskCreated returns false when the direction is already at TransferItemMax; the
            // item then stays Waiting until a finishing item starts it from StatusChange.
            if (NewTaskCreated())
            {
                this.DoTest();
            }

        }

        public void Stop()
        {
            // The Stopped status makes StatusChange delete the config file and take the item off
            // the static list.
            this.Status = TransferStatus.Stopped;
        }

        public int Server { get; set; }

        /// <summary>
        /// Removes every item with the given login index and returns how many were removed. The
        /// predicate first saves any item not yet saved, so every item checked gets saved, not only
        /// the ones removed.
        /// </summary>
        protected static int DoClearItem(int loginindex)
        {
            lock (TransferItemList)
            {
                return _transferItemList.RemoveAll((m) =>
                {
                    if (!m.saved)
                    {
                        m.SaveTransferConfig();
                    }
                    return m.LoginIndex == loginindex;
                });
            }
        }

        public int GetCurrentThreadCount()
        {
            return this.TransferTItems.Count;
        }

        /// <summary>
        /// 一个被线程完成时的回调
        /// 如果有已完成的线程并且有新的区块则添加新的任务
        /// 否则继续遍历
        /// </summary>
        private void TransferItem_TransferCompleted(object sender, EventArgs e)
        {
            // The worker finished its block, so the completion is recorded with success true,
            // which adds the block's bytes to the done total.
            this.OnTransferItemToNext(sender as ITransferItem, true);
        }

        /// <summary>
        /// Puts the whole block (its original start and size) back for retry, then moves on with
        /// success false. The worker's partial OffsetPosition is dropped and its bytes are not
        /// added to ComplatedTransferPostion.
        /// </summary>
        private void TransferItem_TransferTimeout(object sender, EventArgs e)
        {
            var t = sender as ITransferItem;
            lock (this)
            {
                this.TimeoutBlockList.Add(new TransferItemConfig() { BlockSize = t.BlockSize, Index = t.BlockIndex, Postion = t.StartPosition });
            }
            System.IRecorderHasCallerEx.LogFast(Logger.Info, "transfer timeout:", new LoggerArgs(t.StartPosition.ToShowSizeText(), string.Join(",", this.TaskIdList), t.ThreadIndex, t.BlockIndex, t.BlockSize.ToShowSizeText()));
            OnTransferItemToNext(t, false);
        }


        /// <summary>
        /// Adjusts block size from recent request times. Each call adds the worker's HTTP time in
        /// whole seconds. With at least 10 samples (at most the last 20 kept), blocksize is halved
        /// when more than 40% are over 100 s, and doubled up to a cap when more than 80% are under
        /// 35 s. For example, with 10 samples of which 5 are over 100 s, 5 &gt; 4, so 10 becomes 5.
        /// </summary>
        static protected void AddTimeSpanToList(ref List<decimal> ints, ITransferItem transfer, ref decimal blocksize, int dc, bool upload)
        {
            lock (ints)
            {
                ints.Add((int)transfer.HttpUsingTime.TotalSeconds);
                // The sample is added before this check, so the tenth call is the first that can
                // change the size.
                if (ints.Count < MinRecordCount)
                {
                    return;
                }
                // Checked after the add, so the window goes from 21 back to 20 and keeps only the
                // latest samples.
                if (ints.Count > MaxRecordCount)
                {
                    ints.RemoveAt(0);
                }
                int small = 0;
                int high = 0;
                
                foreach (var x in ints)
                {
                    if (x > MaxUsedTimeSpanToLowerBlock)
                    {
                        high++;
                    }
                    if (x < MinUsedTimeSpanToUpperBlock)
                    {
                        small++;
                    }
                }
                bool? changed = null;
                bool isreal = false;
                if (high > HasProcToDoLower * ints.Count)
                {
                    changed = false;
                    //太慢
                    if (blocksize > MinBlockSize)
                    {
                        blocksize = blocksize / 2;
                        isreal = true;
                    }
                }
                else if (small > HasProcToDoUpper * ints.Count)
                {
                    //较快
                    var maxb = MaxBlockSize;
                    // A nonzero measured speed for this data center and direction lowers the
                    // doubling cap from MaxBlockSize to 20 or 40, depending on which threshold the
                    // speed falls under.
                    var speed = TransferProcessService.GetTransferSpeed(dc, upload);
                    if (speed != 0)
                    {
                        if (speed <= MinRecordCount && maxb > MaxRecordCount)
                        {
                            maxb = MaxRecordCount;
                        }
                        else if (speed <= MaxRecordCount && maxb > 40)
                        {
                            maxb = 40;
                        }
                    }
                    changed = true;
                    if (blocksize < maxb)
                    {
                        blocksize = blocksize * 2;
                        isreal = true;
                    }
                }
                // changed is set whenever a direction was chosen, even if blocksize was already at
                // its limit (isreal false). The samples are then cleared, so the next change needs
                // 10 new samples.
                if (changed != null)
                {
                    ints.Clear();
                    System.IRecorderNoCallerEx.LogFastV(Logger.Info, "blocksize to changed", upload ? CateUploadTask : "download", changed.Value ? "bigger" : "smaller", blocksize.ToString("F2"), isreal);
                }
            }


        }

        /// <summary>
        /// Adds a timing record for the block and, on success, adds its size to
        /// ComplatedTransferPostion, both under lock(this); TransferItemToNext then removes the
        /// worker and refills the slots.
        /// </summary>
        protected virtual void OnTransferItemToNext(ITransferItem sender, bool suc)
        {
            lock (this)
            {
                this.RecordList.Add(new TransferRecordModel() { Index = sender.BlockIndex, BeginTime = sender.BeginTime, EndTime = DateTime.Now, Size = (int)sender.BlockSize });
                if (suc)
                {
                    this.ComplatedTransferPostion += sender.BlockSize;
                }
            }
            TransferItemToNext(sender, suc);
        }

        /// <summary>
        /// Does nothing for a stopped or paused item. Otherwise it sets Transfering (which saves
        /// through StatusChange), rebuilds the workers for blocks that were in flight at the last
        /// save, and calls TransNext to fill the remaining slots.
        /// </summary>
        protected void StartOrContinue()
        {
            if (this.Status == TransferStatus.Stopped || this.Status == TransferStatus.Pausing || this.Status == TransferStatus.Paused)
            {
                System.IRecorderHasCallerEx.LogFast(Logger.Info, "tranfser stopped:", new LoggerArgs(this.Status, string.Join(",", this.TaskIdList)));
                return;
            }
            // Starts the timing span that SaveTransferConfig adds to UsedTimespan.
            this.begintime = DateTime.Now;
            this.Status = TransferStatus.Transfering;
            if (this.TransferConfig==null)
            {
                this.TransferToConfigPrivate();
            }
            // Items is null for a config that has never held running blocks, so there is nothing
            // to rebuild.
            if (this.TransferConfig.Items == null)
            {
                this.TransferConfig.Items = new List<TransferItemConfig>();
                System.IRecorderHasCallerEx.LogFast(Logger.Info, "transferitembase continue config empty:", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList)));
            }
            else
            {
                var cs = new List<string>();
                lock (this)
                {
                    int i = 0;
                    foreach (var r in this.TransferConfig.Items)
                    {
                        // Each saved block is rebuilt with its own start and size, and the slot
                        // numbers run from 0 in saved order.
                        var ti = BuildRealTransferApiItem(r, i++);
                        if (ti == null)
                        {
                            System.IRecorderHasCallerEx.LogFast(Logger.Info, "build transfer null:", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList)));
                            continue;
                        }
                        cs.Add(string.Format("{0}:{1}", ti.BlockIndex, ti.StartPosition));
                    }
                }
                System.IRecorderHasCallerEx.LogFast(Logger.Info, "transferitembase continue config items:", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList), string.Join(",", cs)));
                // The rebuilt workers are now in TransferTItems and will be written back from
                // there at the next save, so the loaded entries are dropped.
                this.TransferConfig.Items.Clear();
            }
            
            // For items loaded from a file, this flag has kept TransferToConfigPrivate from
            // overwriting the loaded Items with the still-empty worker list during saves made by
            // earlier status changes; from here on, normal saves resume.
            notsavedconfig = false;
            this.TransNext(0);
        }

        private bool notsavedconfig = false;

        /// <summary>
        /// 传输下一个区块
        /// connect是否已完成,即时一个传输完成都不代表直接结束了
        /// </summary>
        protected void TransNext(int currentindex)
        {
            // Marks the end of the current timing span. The method then checks status and the
            // service gate for this direction, saves the config so progress is on disk after every
            // block, builds workers for free slots, and completes the item when none are running.
            this.endtime = DateTime.Now;
            // Errored is also checked here because a failing worker or gate sets it while other
            // workers are still reporting in.
            if (this.Status == TransferStatus.Stopped || this.Status == TransferStatus.Pausing || this.Status == TransferStatus.Paused || this.Status == TransferStatus.Errored)
            {
                System.IRecorderHasCallerEx.LogFast(Logger.Info, "tranfser stopped:", new LoggerArgs(this.Status, string.Join(",", this.TaskIdList)));
                return;
            }
            if (this.Cate==TransferType.Upload || this.Cate == TransferType.UploadQuic)
            {
                // A false answer from the service stops the item as Errored instead of starting
                // more blocks.
                if (!TransferProcessService.CanNextUpload(this.TaskIdList))
                {
                    this.Status = TransferStatus.Errored;
                    return;
                }
            }
            else if (this.Cate==TransferType.Download)
            {
                if (!TransferProcessService.CanNextDownload(this.TaskIdList))
                {
                    this.Status = TransferStatus.Errored;
                    return;
                }
            }
            this.SaveTransferConfig();
            lock (this)
            {
                if (this.TransferTItems.Count < this.MaxThreadCount)
                {
                    // Worker count taken before the loop, because each successful build adds to
                    // TransferTItems. With 3 slots and 1 running, it tries 2 builds with slot
                    // numbers currentindex and currentindex+1.
                    var clist = this.TransferTItems.Count;
                    for (int i = 0; i < this.MaxThreadCount - clist; i++)
                    {
                        // A null result means no new, timeout or saved block is left; that is
                        // expected near the end and is only logged.
                        if (BuildRealTransferApiItem(null, currentindex + i) == null)
                        {
                            System.IRecorderHasCallerEx.LogFast(Logger.Info, "trans next record 1:", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList), this.TransferTItems.Count, Thread.CurrentThread.ManagedThreadId.ToString()));
                        }
                    }
                }
                // Reached only when no worker is running and none could be built, so every block
                // has ended; DoThisCompleted is virtual so subclasses can add steps such as
                // verification.
                if (this.TransferTItems.Count == 0)
                {
                    System.IRecorderHasCallerEx.LogFast(Logger.Info, "trans next record X:", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList), this.TransferTItems.Count, Thread.CurrentThread.ManagedThreadId.ToString()));
                    this.DoThisCompleted();
                }
            }
        }

        protected virtual void DoThisCompleted()
        {
            this.Status = TransferStatus.Completed;
            
        }

        /// <summary>
        /// Returns null when NextTransferIndex is -1, no timeout block is waiting and no saved
        /// block is given. Otherwise a saved block is used as is; if none is given, the first
        /// timeout block comes next, and then the next sequential block. Both callers hold
        /// lock(this), which guards the cursor and TimeoutBlockList.
        /// </summary>
        protected virtual ITransferItem BuildRealTransferApiItem(TransferItemConfig itemConfig, int threadindex)
        {
            if (NextTransferIndex == -1 && TimeoutBlockList.Count == 0 && itemConfig==null)
            {
                return null;
            }
            // The subclass supplies the worker type; the lines after it set the fields every
            // worker shares.
            var m = this.BuildCurrentTransferItem();
            m.ThreadIndex = threadindex;
            m.Server = Server;
            m.TransferItemBase = this;
            m.DataCenter = this.DataCenter;
            m.TransferUID = TransferUID;
            m.OffsetPosition = 0;
            if (itemConfig == null)
            {
                // Timeout blocks are resent in pieces of the current block size, so a large
                // timed-out block can be split across several workers.
                m.BlockSize = GetNextBlockSize();
                if (TimeoutBlockList.Count > 0)
                {
                    var tc = TimeoutBlockList[0];
                    m.StartPosition = tc.Postion;
                    m.BlockIndex = tc.Index;
                    // Example: a 10 MB timeout block at 0 with a 4 MB piece size gives a worker
                    // for 0 to 4 MB and leaves 6 MB at 4 MB in the list; a 3 MB leftover is sent
                    // whole and taken off the list. Every piece keeps the original BlockIndex.
                    if (tc.BlockSize > m.BlockSize)
                    {
                        tc.BlockSize -= m.BlockSize;
                        tc.Postion += m.BlockSize;
                    }
                    else
                    {
                        m.BlockSize = tc.BlockSize;
                        TimeoutBlockList.RemoveAt(0);
                    }
                    System.IRecorderHasCallerEx.LogFast(Logger.Info, "re transfer timeout block:", new LoggerArgs(m.StartPosition.ToShowSizeText(), string.Join(",", this.TaskIdList), m.ThreadIndex, m.BlockIndex, m.BlockSize.ToShowSizeText()));

                }
                else
                {
                    m.BlockIndex = (int)NextTransferIndex;
                    m.StartPosition = NextTransferPosition;
                    // Last block: with FileSize 10 MB, next position 8 MB and size 4 MB, the
                    // worker gets the remaining 2 MB and the cursor is set to -1.
                    // NextTransferPosition is not advanced in this case.
                    if (NextTransferPosition + m.BlockSize > FileSize)
                    {
                        NextTransferIndex = -1;
                        m.BlockSize = (FileSize - NextTransferPosition);
                    }
                    else
                    {
                        NextTransferIndex++;
                        NextTransferPosition = NextTransferPosition + m.BlockSize;
                        System.IRecorderHasCallerEx.LogFast(Logger.Info, "transfer next block:", new LoggerArgs(m.StartPosition.ToShowSizeText(), string.Join(",", this.TaskIdList), m.ThreadIndex, m.BlockIndex, m.BlockSize.ToShowSizeText()));
                        // An exact fit (position 6 MB plus 4 MB equals 10 MB) moves the cursor to
                        // the end and also marks it as finished.
                        if (FileSize == NextTransferPosition)
                        {
                            NextTransferIndex = -1;
                        }
                    }
                }
            }
            else {
                m.StartPosition = itemConfig.Postion;
                m.BlockSize = itemConfig.BlockSize;
                m.BlockIndex = itemConfig.Index;
            }
            // The worker is added to the list and its handlers are attached before Start, so any
            // callback it raises finds it in TransferTItems.
            this.TransferTItems.Add(m);
            m.TransferCompleted += this.TransferItem_TransferCompleted;
            m.TransferTimeout += TransferItem_TransferTimeout;
            m.ProcessChanged += this.TransferItem_ProcessChanged;
            m.TransferErrored += TransferItem_TransferErrored;
            m.TransferCancel += TransferItem_TransferCancel;
            m.Start();
            return m;
        }

        /// <summary>
        /// A cancelled worker is only removed and its slot refilled; no timing record is added and
        /// no bytes are counted.
        /// </summary>
        protected void TransferItem_TransferCancel(object sender, EventArgs e)
        {
            TransferItemToNext(sender, false);
        }

        private void TransferItemToNext(object sender, bool suc)
        {
            // Callbacks for an item no longer on the static list (it has finished, been removed,
            // or the list was cleared at logout) are logged and ignored, so no further blocks
            // start.
            var it = sender as ITransferItem;
            if (!TransferItemList.Contains(this))
            {
                System.IRecorderHasCallerEx.LogFast(Logger.Info, "transfer block next canceld", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList), it.BlockIndex, Thread.CurrentThread.ManagedThreadId, suc.ToString()));
                return;
            }
            it.LastProcessChange();
            int c = 0;
            System.IRecorderHasCallerEx.LogFast(Logger.Info, "transfer block next", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList), it.BlockIndex, Thread.CurrentThread.ManagedThreadId, suc.ToString()));
            lock (this)
            {
                // The worker is removed from the list, and on success its block index is recorded,
                // inside the same lock so progress and config snapshots see both changes together.
                this.TransferTItems.Remove(it);
                if (suc)
                {
                    this.TransferedBlockIndex.Add(it.BlockIndex);
                    System.IRecorderHasCallerEx.LogFast(Logger.Info, "transfer block complated", new LoggerArgs(this.CIndexShow(), it.BlockIndex, this.Cate.ToString(), string.Join(",", this.TaskIdList), it.BlockIndex, Thread.CurrentThread.ManagedThreadId, suc.ToString()));
                }
                c = this.TransferTItems.Count;
            }
            // A Pausing item becomes Paused only when its last worker ends; the TransNext call
            // below then returns at once because of the Paused status.
            if (c == 0)
            {
                if (this.Status == TransferStatus.Pausing)
                {
                    this.Status = TransferStatus.Paused;
                }
                System.IRecorderHasCallerEx.LogFast(Logger.Info, "TransferTItems.Count = 0", new LoggerArgs(this.CIndexShow(), this.Cate.ToString(), string.Join(",", this.TaskIdList), Thread.CurrentThread.ManagedThreadId, suc.ToString()));
            }

            // Passing the freed slot number means the first replacement worker gets the same
            // ThreadIndex.
            this.TransNext(it.ThreadIndex);
        }
        private void TransferItem_TransferErrored(object sender, EventArgs e)
        {
            ITransferItem tif = (ITransferItem)sender;
            // ErrorCode 0 goes through DoError (Errored status plus a user notice); code 1 sets
            // Errored and raises Static_FolderAuthErrored; any other code changes nothing here.
            if (tif.ErrorCode == 0)
            {
                this.DoError((sender as ITransferItem).ErrorMsg, "传输出错", "unkown");
            }
            else if (tif.ErrorCode == 1)
            {
                this.Status = TransferStatus.Errored;
                TransferItemBase.Static_FolderAuthErrored?.Invoke(this, this);
            }
        }

        private void TransferItem_ProcessChanged(object sender, EventArgs e)
        {
            // Speed is the sum of all running workers' speeds, recomputed on every progress
            // callback from any worker.
            var ts = 0.0;
            var speedcount = new StringBuilder();
            lock (this) {
                foreach (var t in this.TransferTItems)
                {
                    ts += t.Speed;
                    speedcount.Append(string.Format("{0},{1};", t.BlockIndex, t.Speed.ToShowSizeText()));
                }
            }
            System.IRecorderHasCallerEx.LogFast(Logger.Info, "process changed show:", new LoggerArgs(speedcount.ToString()));
            this.Speed = ts;
        }

        

        /// <summary>
        /// 暂停传输的正确方式
        /// </summary>
        public bool Pause()
        {
            // Returns false while a status change from an earlier call is still waiting to pass
            // through StatusChange, which clears IsStatusChanging. It returns true when the item
            // is already Paused or has just been set to Pausing. Paused itself comes later, when
            // the last worker ends.
            System.IRecorderHasCallerEx.LogFast(Logger.Info, "tranfser paused:", new LoggerArgs(this.Status, string.Join(",", this.TaskIdList)));
            if (IsStatusChanging)
            {
                return false;
            }
            if (this.Status == TransferStatus.Paused)
            {
                return true;
            }
            IsStatusChanging = true;
            this.Status = TransferStatus.Pausing;
            return true;
        }

        /// <summary>
        /// Set by Pause and cleared at the top of StatusChange.
        /// </summary>
        bool IsStatusChanging = false;

        /// <summary>
        /// 刷新传输配置文件
        /// </summary>
        protected void SaveTransferConfig()
        {
            // Completed, Stopped, Errored and MustDelete items no longer need a resume file, so
            // the file is deleted instead of written.
            if (this.Status == TransferStatus.Completed || this.Status == TransferStatus.Stopped || this.Status == TransferStatus.Errored || this.MustDelete)
            {
                this.RemoveTransferConfig();
                return;
            }
            // If no app or logged-in user is available, this sets Pausing and leaves the folder
            // name empty.
            this.RefreshTransferFolder();
            //获取最新配置
            this.TransferToConfigPrivate();
            //将配置写入文件
            lock (this)
            {
                // Adds the time since the last reset, e.g. begintime 10:00:00 and endtime 10:00:05
                // add 5000 ms; begintime is then reset so the next save counts only new time.
                // endtime earlier than begintime means TransNext has not run since the reset, so
                // nothing is added.
                if (endtime >= begintime)
                {
                    this.UsedTimespan += (int)(endtime - begintime).TotalMilliseconds;
                    begintime = DateTime.Now;
                }
                try
                {
                    using (StreamWriter sw = new StreamWriter(Path.Combine(transferFolderName, TransferConfigFilename)))
                    {
                        //把配置类序列化为Json写入文件
                        sw.Write(JsonConvert.SerializeObject(this.TransferConfig));
                    }
                    // Reached only when the write succeeds; an IOException is ignored, leaving
                    // saved as it was and the next save to try again.
                    saved = true;
                }
                catch (IOException)
                {

                }
            }
        }

        /// <summary>
        /// Builds the folder path once (local app data, transfer folder, user name, kind
        /// sub-folder) and caches it; later calls only make sure the directory exists. With
        /// isremove true, a missing app or user just returns without changing status.
        /// </summary>
        private void RefreshTransferFolder(bool isremove=false)
        {
            if (string.IsNullOrEmpty(this.transferFolderName))
            {
                var app = System.Windows.Application.Current?.GetApp();
                if (app == null)
                {
                    if (!isremove)
                    {
                        this.Status = TransferStatus.Pausing;
                    }
                    return;
                }
                var username = app.CurrentUser?.Username;
                if (username == null)
                {
                    if (!isremove)
                    {
                        this.Status = TransferStatus.Pausing;
                    }
                    return;
                }
                string name = "";
                switch (this.Cate)
                {
                    case TransferType.Upload:
                    case TransferType.UploadQuic:
                        name = TransferItemBase.CateUploadTask;
                        break;
                    case TransferType.DownloadZip:
                        name = TransferItemBase.CateDownloadZip;
                        break;
                    case TransferType.Download:
                        name = TransferItemBase.CateDownloadFrame;
                        break;
                }
                transferFolderName = Path.Combine(app.LocalAppData, ConstText.Folder_TransferDirName, username, name);
            }
            if (!Directory.Exists(transferFolderName))
            {
                Directory.CreateDirectory(transferFolderName);
            }
        }
        protected const string CateUploadTask = "upload";
        protected const string CateDownloadFrame = "downloadframe";
        protected const string CateDownloadZip = "downloadzip";
        /// <summary>
        /// Largest number of request-time samples AddTimeSpanToList keeps.
        /// </summary>
        protected const int MaxRecordCount = 20;
        /// <summary>
        /// Samples needed before AddTimeSpanToList changes the block size.
        /// </summary>
        protected const int MinRecordCount = 10;
        /// <summary>
        /// Seconds above which a request counts as slow.
        /// </summary>
        protected const int MaxUsedTimeSpanToLowerBlock = 100;
        /// <summary>
        /// Seconds below which a request counts as fast.
        /// </summary>
        protected const int MinUsedTimeSpanToUpperBlock = 35;
        /// <summary>
        /// Share of slow samples above which the block size is halved.
        /// </summary>
        protected const double HasProcToDoLower = 0.4;
        /// <summary>
        /// Share of fast samples above which the block size is doubled.
        /// </summary>
        protected const double HasProcToDoUpper = 0.8;
        /// <summary>
        /// Top of the doubling range; halving it seven times reaches MinBlockSize (80 / 128 =
        /// 0.625).
        /// </summary>
        protected const decimal MaxBlockSize = 80;

        /// <summary>
        /// Floor below which halving stops.
        /// </summary>
        protected const decimal MinBlockSize = 0.625M;

        /// <summary>
        /// Size in bytes of the next fresh block; it also sets the piece size used to split timeout
        /// blocks.
        /// </summary>
        protected abstract long GetNextBlockSize();
        /// <summary>
        /// 删除传输配置文件
        /// </summary>
        protected void RemoveTransferConfig()
        {
            // Works out the folder without the Pausing side effect before deleting the file.
            this.RefreshTransferFolder(true);
            if (File.Exists(Path.Combine(transferFolderName, TransferConfigFilename))) {
                File.Delete(Path.Combine(transferFolderName, TransferConfigFilename));
            }
        }

        /// <summary>
        /// Rebuilds an item from a saved JSON file. It returns null if the file is missing, the
        /// JSON does not parse, or the saved Cate is not Upload, Download or DownloadZip. The
        /// constructor puts the new item on the static list, and the item resumes from the saved
        /// cursor, blocks and timings.
        /// </summary>
        public static TransferItemBase BuildFromConfigFile(string config, int loginindex)
        {
            if (!File.Exists(config))
            {
                return null;
            }
            TransferConfig tc = null;
            while (true)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(config))
                    {
                        var rs = sr.ReadToEnd();
                        try
                        {
                            tc = JsonConvert.DeserializeObject<TransferConfig>(rs);
                            System.IRecorderHasCallerEx.LogFast(Logger.Info, "load transfer:", new LoggerArgs(rs));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (IOException)
                {
                    // An IOException while the file still exists (for instance while another
                    // writer has it open) leads to a retry every 30 ms until the read succeeds or
                    // the file disappears.
                    if (!File.Exists(config))
                    {
                        return null;
                    }
                    Thread.Sleep(30);
                    continue;
                }
                break;
            }
                    
            if (tc == null)
            {
                return null;
            }
            TransferItemBase result = null;
            switch (tc.Cate)
            {
                case TransferType.Upload:
                    result = new UploadTask();
                    break;
                case TransferType.Download:
                    result = new DownloadFrame();
                    break;
                case TransferType.DownloadZip:
                    result = new DownloadZip();
                    break;
            }
            if (result != null)
            {
                // The item counts as already saved, and FirstInThis false marks it as restored
                // rather than new.
                result.saved = true;
                result.LoginIndex = loginindex;
                result.FirstInThis = false;
                result.TransferConfig = tc;
                result.transferFolderName = Path.GetDirectoryName(config);
                result.TransferConfigFilename = Path.GetFileName(config);
                // Keeps the loaded Items from being overwritten by saves made before
                // StartOrContinue rebuilds the workers.
                result.notsavedconfig = true;
                result.ConfigToTransfer();
            }
            return result;
        }

        /// <summary>
        /// Copies saved fields back into live state and replaces null lists with empty ones. A
        /// saved Priority of 0 keeps the value the constructor gave. The block cursor is restored
        /// only for Version above 0; otherwise it restarts at index 0 and position 0.
        /// </summary>
        protected virtual void ConfigToTransfer() {
            this.Cate = this.TransferConfig.Cate;
            this.UsedTimespan = this.TransferConfig.UsedTimespan;
            this.DataCenter = this.TransferConfig.DataCenter;
            this.TaskIdList = this.TransferConfig.TaskId;
            this.Filename = this.TransferConfig.Filename;
            this.TaskShow = this.TransferConfig.TaskShow;
            this.FileSize = this.TransferConfig.FileSize;
            this.Server = this.TransferConfig.Server;
            this.TaskName = this.TransferConfig.TaskName;
            this.ShowIdList = this.TransferConfig.ShowIdList;
            this.TimeoutBlockList = this.TransferConfig.TimeoutBlockList ?? new List<TransferItemConfig>();
            this.ComplatedTransferPostion = this.TransferConfig.ComplatedTransferPostion;
            this.RecordList = this.TransferConfig.RecordList ?? new List<TransferRecordModel>();
            if (this.TransferConfig.Priority != 0)
            {
                this.Priority = this.TransferConfig.Priority;
            }
            this.TransferedBlockIndex = this.TransferConfig.CompleteBlockList ?? new List<int>();
            if (this.TransferConfig.Version > 0)
            {
                this.NextTransferIndex = this.TransferConfig.NextTransferIndex;
                this.NextTransferPosition = this.TransferConfig.NextTransferPosition;
            }
        }


        /// <summary>
        /// 获取传输配置，线程安全
        /// </summary>
        private void TransferToConfigPrivate()
        {
            // While the flag is set, the loaded config is left untouched so its Items survive
            // until the workers are rebuilt.
            if (notsavedconfig)
            {
                return;
            }
            lock (this)
            {
                if (this.TransferConfig == null)
                {
                    // A new config is created on the first save and stamped with its creation
                    // time.
                    this.TransferConfig = new TransferConfig() { CreateTime = System.DateTime.Now.ToString("MM-dd HH:mm:ss.fff") };
                }
                this.TransfreToConfig();
            }
        }

        /// <summary>
        /// Captures the live state. Items lists each running worker's block from its start
        /// position, so a resumed block is sent again from its beginning. TimeoutBlockList and
        /// RecordList are assigned as the same list objects, not copies. Version 2 tells
        /// ConfigToTransfer that the cursor fields are present.
        /// </summary>
        protected virtual void TransfreToConfig() {
            this.TransferConfig.Cate = this.Cate;
            this.TransferConfig.TaskShow = this.TaskShow;
            this.TransferConfig.UsedTimespan = this.UsedTimespan;
            this.TransferConfig.DataCenter = this.DataCenter;
            this.TransferConfig.Items = new List<TransferItemConfig>();
            foreach (var ti in this.TransferTItems)
            {
                this.TransferConfig.Items.Add(new TransferItemConfig()
                {
                    BlockSize = ti.BlockSize,
                    Index = ti.BlockIndex,
                    Postion = ti.StartPosition
                });
            }
            this.TransferConfig.TimeoutBlockList = this.TimeoutBlockList;
            this.TransferConfig.Server = this.Server;
            this.TransferConfig.Priority = this.Priority;
            this.TransferConfig.Filename = this.Filename;
            this.TransferConfig.TaskName = this.TaskName;
            this.TransferConfig.FileSize = this.FileSize;
            this.TransferConfig.TaskId = this.TaskIdList;
            this.TransferConfig.ShowIdList = this.ShowIdList;
            this.TransferConfig.RecordList = this.RecordList;
            this.TransferConfig.CompleteBlockList = this.TransferedBlockIndex ?? new List<int>();
            this.TransferConfig.OtherParamters = new Dictionary<string, string>();
            this.TransferConfig.Version = 2;
            this.TransferConfig.NextTransferPosition = this.NextTransferPosition;
            this.TransferConfig.NextTransferIndex = this.NextTransferIndex;
            this.TransferConfig.ComplatedTransferPostion = this.ComplatedTransferPostion;
        }

        private bool CanNewTransferItem()
        {
            var cannew = true;
            // Uploads (Upload, UploadQuic) and downloads (Download, DownloadZip) are counted as
            // separate groups.
            bool currentType = Cate == TransferType.Upload||Cate==TransferType.UploadQuic;
            lock (TransferItemList)
            {
                // Counts the items in this item's group that are Transfering or Startuping; this
                // item is still Waiting here, so it does not count itself. With TransferItemMax 1
                // and one download already transferring, a new download is refused.
                if (_transferItemList.Where((m) =>
                {
                    if (m.Status == TransferStatus.Transfering || m.Status == TransferStatus.Startuping)
                    {
                        if (currentType)
                        {
                            if (m.Cate == TransferType.Upload || m.Cate == TransferType.UploadQuic)
                            {
                                return true;
                            }
                        }
                        else if (m.Cate == TransferType.Download || m.Cate == TransferType.DownloadZip)
                        {
                            return true;
                        }
                    }
                    return false;
                }).Count() >= TransferItemMax)
                {
                    cannew = false;
                }
            }
            if (!cannew)
            {
                {
                    System.IRecorderNoCallerEx.LogFastV(Logger.Info,
                    "transfer item join order list",
                    this.Cate,
                    string.Join(",", this.TaskIdList),
                    Filename,"count:"+TransferItemList.Count.ToString());
                }
                // With extended logging on, also dumps every queued item's ids, kind, status and
                // file name.
                if (GARLEZO.Basic.LocalStorage.LogPlus)
                {
                    List<object> ss = new List<object>();
                    lock (TransferItemList)
                    {
                        foreach (var a in _transferItemList)
                        {
                            ss.Add(new {id=string.Join(",",a.TaskIdList),a.Cate,a.Status,a.Filename });
                        }
                    }
                    System.IRecorderNoCallerEx.LogFastV(Logger.Info,
                        "transfer item join order list current:" + JsonConvert.SerializeObject(ss)
                    );
                }
                
            }
            return cannew;

        }

        /// <summary>
        /// 当一个新的传输任务被创建时调用
        /// </summary>
        protected bool NewTaskCreated()
        {
            // The config file name is fixed here on first start; it persists across saves and
            // restarts.
            if (String.IsNullOrEmpty(TransferConfigFilename))
            {
                TransferConfigFilename = Guid.NewGuid().ToString("N")+".json";
            }
            // Waiting runs StatusChange, which raises the status events and writes the first
            // config, before the admission check.
            Status = TransferStatus.Waiting;
            TransferItemBase.Static_NewTransferTask?.Invoke(this, EventArgs.Empty);
            if (!CanNewTransferItem())
            {
                return false;
            }
            // Admitted: Startuping counts against the group limit at once, so another item checked
            // right after is refused.
            Status = TransferStatus.Startuping;
            return true;
        }

        protected async void StatusChange()
        {
            // Clears the Pause guard so Pause can be accepted again.
            this.IsStatusChanging = false;
            // After logout, IsAllPausing suppresses events, syncing and the queue step below; the
            // config is still saved so the paused state reaches disk.
            if (!IsAllPausing)
            {
                this.StatusChanged?.Invoke(this, EventArgs.Empty);
                TransferItemBase.Static_StatusChanged?.Invoke(this, EventArgs.Empty);
                this.SyncStatusToTransferItem();
            }
            this.SaveTransferConfig();
            if (IsAllPausing)
            {
                return;
            }
            if (this.Status == TransferStatus.Startuping)
            {
                System.IRecorderHasCallerEx.LogFast(Logger.Info, "transfer status begin: ", new LoggerArgs(this.CIndexShow(), string.Join(",", this.TaskIdList), this.Status));
            }
            int ct = -1;
            // Only final or paused statuses get past here to free the item's queue slot and start
            // another item.
            if (this.Status == TransferStatus.Completed || this.Status == TransferStatus.Errored || this.Status == TransferStatus.Paused || this.Status == TransferStatus.Stopped)
            {
                System.IRecorderNoCallerEx.LogFormatV(Logger.Info, "--transfer status end------ \nCate: {4}\ntaskids:{0}\nStatus: {1}\nUsedTimespan:{2}\nindex:{3}\norderlistcount:{5}\nfilesize:{6}",
                    string.Join(",", this.TaskIdList),
                    this.Status,
                    this.UsedTimespan/1000,
                    CIndexShow(),
                    this.Cate,
                    TransferItemList.Count-1,
                    FileSize.ToShowSizeText()
                    );
                // Subclass hook run before the item leaves the list.
                this.OnTransferCompleted();
                lock (TransferItemList)
                {
                    // A Paused item stays on the list so it can be resumed; the other statuses
                    // remove it.
                    if (this.Status != TransferStatus.Paused)
                    {
                        _transferItemList.Remove(this);
                        List<object> lo = new List<object>() { 
                            string.Join(",", this.TaskIdList)
                        };
                        if (this is DownloadFrame dif)
                        {
                            lo.Add(dif.FrameId);
                        }
                        lo.Add(_transferItemList.Where(m => m.Cate == this.Cate).Count());
                        System.IRecorderNoCallerEx.LogFastV(Logger.Info, "transfer item list:", lo.ToArray());
                    }
                    var isupload = this.Cate == TransferType.Upload || Cate == TransferType.UploadQuic;
                    // Candidates are Waiting items in the same group as this item.
                    var query = _transferItemList.Where((m) => m.Status == TransferStatus.Waiting &&
                        (isupload ? (m.Cate == TransferType.Upload||m.Cate==TransferType.UploadQuic) : (m.Cate == TransferType.Download || m.Cate == TransferType.DownloadZip))
                    );
                    if (DoHandleAll)
                    {
                        query = query.Where((m) => !m.TaskIdList.Contains(this.TaskIdList.FirstOrDefault()));
                    }
                    if (LocalStorage.LogPlus)
                    {

                        System.IRecorderNoCallerEx.LogFastV(Logger.Info, "next  current:",
                                    this.Cate,
                                    string.Join(",", this.TaskIdList),
                                    "list",
                                    JsonConvert.SerializeObject(_transferItemList.Select(m => new { id = m.TaskIdList, cate = m.Cate.ToString(), status = m.Status.ToString() })),
                                    "querylist",
                                    JsonConvert.SerializeObject(query),
                                    DoHandleAll
                                    );
                    }
                    DoHandleAll = false;
                    // Picks the first candidate in TransferBaseComparer order. Start runs inside
                    // this list lock, and CanNewTransferItem locks the same list again on the same
                    // thread, which Monitor allows because the lock is reentrant.
                    var ti = (query.OrderBy((m) => m, new TransferBaseComparer()).FirstOrDefault());
                    if (ti != null)
                    {
                        ti.Start();
                    }
                    // ct stays -1 unless the shutdown setting matches this item's kind; it then
                    // holds the items left in that group, and 0 triggers the prompt below. The
                    // Download setting counts only Download items, not DownloadZip.
                    switch (AutoShutdownSetting)
                    {
                        case AutoShutdownCate.Upload:
                            if (this.Cate == TransferType.Upload||Cate==TransferType.UploadQuic)
                            {
                                ct = (_transferItemList.Where((m) => m.Cate == TransferType.Upload || m.Cate == TransferType.UploadQuic).Count());
                            }
                            break;
                        case AutoShutdownCate.Download:
                            if (this.Cate == TransferType.Download)
                            {
                                ct = (_transferItemList.Where((m) => m.Cate == TransferType.Download).Count());
                            }
                            break;
                        case AutoShutdownCate.All:
                            ct = _transferItemList.Count;
                            break;
                    }
                }
            }
            if (this.Status == TransferStatus.Completed)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var a in this.RecordList)
                {
                    sb.Append(a.ToString());
                }
                var ec = "";
                // For a frame download, the service's downloading mark for the task is cleared
                // only when no other single-task Download item for the same task id remains.
                if (this is DownloadFrame f && f.FrameId != 0)
                {
                    ec = "fid:" + f.FrameId;
                    var tid = this.TaskIdList[0];
                    bool exist;
                    lock (TransferItemList)
                    {
                        exist = _transferItemList.Where((m) => m.TaskIdList.Count == 1 && m.TaskIdList[0] == tid && m.Cate == TransferType.Download).Count() > 0;
                    }
                    if (!exist)
                    {
                        TransferProcessService.RemoveTaskDownloading(tid);
                    }
                }

                // The first field is a 22-character id from a new GUID's 16 bytes in base64, which
                // is 24 characters with the trailing padding cut off.
                System.IRecorderHasCallerEx.LogModelList(TransferProcessService.Transfer, new List<LogBodyModel>()
                {
                    new LogBodyModel(true,Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Substring(0,22)),
                    new LogBodyModel(true,"tid:"+string.Join(",",this.TaskIdList)+ec),
                    new LogBodyModel(true,"cate:"+this.Cate.ToString()),
                    new  LogBodyModel(true,"file:"+ this.Filename+","+this.FileSize),
                    new LogBodyModel(true,"ts:"+sb.ToString())
                });
            }
            if (ct == 0)
            {
                // Shows a message that waits ten seconds and offers two buttons; the first runs a
                // handler that shows another message.
                await MsgBoxEx.ShowMsgWait(
                    this,
                    TimeSpan.FromSeconds(10),
                    "传输任务完成，正在自动关机",
                    "提示",
                    new List<MsgHandler>(new MsgHandler[] {
                        new MsgHandler("关机",()=>{
                            MsgBoxEx.ShowMsg(this,"样子货一下");
                        },null),
                        new MsgHandler("取消关机")
                    }),
                    new CanReference<bool>());
            }
        }

        /// <summary>
        /// Sets IsCompleting on the first TransferItem whose TaskId, parsed as a long, is in this
        /// item's ids, and only when this item's status is Completing. A TaskId that does not parse
        /// throws, and the exception is caught and logged.
        /// </summary>
        private void SyncStatusToTransferItem()
        {
            try
            {
                lock (TransferItem.TransferItemList)
                {
                    foreach (TransferItem t in TransferItem.TransferItemList)
                    {
                        if (t.TaskId != null && TaskIdList != null && TaskIdList.Contains(long.Parse(t.TaskId)))
                        {
                            t.IsCompleting = this.Status== TransferStatus.Completing;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.IRecorderHasCallerEx.LogFast(Logger.Error, "SyncStatusToTransferItem error:", new LoggerArgs(ex.ToString()));
            }
        }

        /// <summary>
        /// Fields written to the log by the Status setter; virtual so subclasses can add their own.
        /// </summary>
        protected virtual List<object> StatusChangeLogOutput(TransferStatus newvalue, TransferStatus oldvalue)
        {
            return new List<object>() { this.CIndexShow(), this.Cate.ToString(), oldvalue.ToString(), ">", newvalue.ToString(), "taskids", string.Join(",", this.TaskIdList) };
        }

        /// <summary>
        /// Set at logout and cleared by LoginCompleted; while true, StatusChange only saves.
        /// </summary>
        static bool IsAllPausing = false;
        /// <summary>
        /// Starts every listed item in comparer order. Each one passes through NewTaskCreated, so
        /// only up to TransferItemMax per group are admitted and the rest wait.
        /// </summary>
        public static void AllStart()
        {
            System.IRecorderNoCallerEx.LogFastV(Logger.Info, "transfer item base allstart:", _transferItemList.Count);
            if (_transferItemList != null)
            {
                foreach (TransferItemBase tb in _transferItemList.OrderBy(m => m, new TransferBaseComparer()))
                {
                    tb.Start();
                }
            }

        }

        public static void LoginCompleted()
        {
            // Resets the logout flag and both hash-building flags for the new session.
            IsAllPausing = false;
            IsUploadBuildHash = false;
            IsDownloadBuildHash = false;
        }

        /// <summary>
        /// Pauses the transferring items, then empties the static list so that later worker
        /// callbacks see the item missing and stop. The calling thread then sleeps one second.
        /// </summary>
        public static void LogoutToPaused()
        {
            IsAllPausing = true;
            if (_transferItemList != null)
            {
                lock (TransferItemList)
                {
                    System.IRecorderNoCallerEx.LogFastV(Logger.Info, "logout to paused:", _transferItemList.Count);
                    foreach (var t in _transferItemList)
                    {
                        if (t != null && t.Status == TransferStatus.Transfering)
                        {
                            t.Pause();
                        }
                    }
                    _transferItemList.Clear();
                }
                Thread.Sleep(1000);
            }

        }
        /// <summary>
        /// Shared across all items; used only for TransferUID.
        /// </summary>
        static Random random = new Random();


        /// <summary>
        /// Every known transfer item; guarded by locking the list.
        /// </summary>
        private static List<TransferItemBase> _transferItemList = new List<TransferItemBase>();


        /// <summary>
        /// An upload shared by several tasks loses just this id and is removed only when no ids
        /// remain; a Download item containing the id is removed at once. DownloadZip items are left
        /// alone. Items being removed while transferring are paused, and MustDelete makes their
        /// next save delete the file.
        /// </summary>
        public static void RemoveTransferTaskFromId(long id)
        {
            lock (TransferItemList)
            {
                List<TransferItemBase> li = new List<TransferItemBase>();
                foreach (var ti in TransferItemList)
                {
                    if (ti.Cate == TransferType.Upload|| ti.Cate == TransferType.UploadQuic)
                    {
                        if (ti.TaskIdList.Contains(id))
                        {
                            ti.TaskIdList.Remove(id);
                            if (ti.TaskIdList.Count == 0)
                            {
                                ti.MustDelete = true;
                                if (ti.Status == TransferStatus.Transfering)
                                {
                                    ti.Pause();
                                }
                                else
                                {
                                    li.Add(ti);
                                }
                            }

                        }
                    }
                    else if (ti.Cate == TransferType.Download)
                    {
                        if (ti.TaskIdList.Contains(id))
                        {
                            ti.MustDelete = true;
                            if (ti.Status == TransferStatus.Transfering)
                            {
                                ti.Pause();
                            }
                            else
                            {
                                li.Add(ti);
                            }
                        }
                    }
                }

                // Stop runs after the loop because it leads through StatusChange to a removal from
                // _transferItemList, which the foreach above is enumerating.
                foreach (var i in li)
                {
                    i.Stop();
                }
            }
        }

        internal static void RemoveThis(TransferItemBase t)
        {
            lock (TransferItemList)
            {
                // Removes the item without a status change, so no config is deleted and no next
                // item is started.
                _transferItemList.Remove(t);
            }
        }

        /// <summary>
        /// 删除任务下未开始的的其他文件夹
        /// </summary>
        internal static void RemoveTransferTaskFromIdDownload(long taskid)
        {
            // Drops Waiting Download items for the task straight from the list without any status
            // change, so their config files stay and no events fire.
            lock (TransferItemList)
            {
                var rlist = new List<TransferItemBase>();
                foreach (var i in _transferItemList)
                {
                    if (i.Cate == TransferType.Download && i.taskidlist.Contains(taskid) && i.Status == TransferStatus.Waiting)
                    {
                        rlist.Add(i);
                    }
                }
                _transferItemList.RemoveAll((m) => { return rlist.Contains(m); });
            }
        }

        public static bool TaskIdIsDownloadingOrWait(long id)
        {
            lock (TransferItemList)
            {
                // True for any Download item holding the id, whatever its status.
                if (TransferItemList.Where((m) => m.Cate == TransferType.Download && m.TaskIdList.Contains(id)).Any())
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Both flags are reset by LoginCompleted.
        /// </summary>
        public static bool IsUploadBuildHash { get; set; }
        public static bool IsDownloadBuildHash { get; set; }
        /// <summary>
        /// Process-wide flag with an internal setter.
        /// </summary>
        public static bool HideTransferProcess { get; internal set; }

        /// <summary>
        /// Total bytes of blocks finished successfully; CheckValidKxhashJson subtracts blocks it
        /// sends again.
        /// </summary>
        private long ComplatedTransferPostion = 0;
        long np = 0;
        /// <summary>
        /// Byte offset where the next fresh block starts. Every change is logged with the task ids
        /// and the old and new values.
        /// </summary>
        private long NextTransferPosition { get { return np; } set { System.IRecorderNoCallerEx.LogFastV(Logger.Info, "NextTransferPosition changed:", string.Join(",", this.TaskIdList), np ,value); np = value; } }
        /// <summary>
        /// Index of the next fresh block, or -1 once the whole file has been handed out.
        /// </summary>
        long NextTransferIndex = 0;
        /// <summary>
        /// Per-block timing records, saved in the config and written to the log when the item
        /// completes.
        /// </summary>
        List<TransferRecordModel> RecordList = null;

        /// <summary>
        /// Stores the message, sets Errored (so StatusChange deletes the config and starts the next
        /// item), logs the old and current task ids, then shows a notice with the item's display
        /// text.
        /// </summary>
        protected void DoError(string errorMsg, string title, string type)
        {
            ErrorMsg = errorMsg;
            Status = TransferStatus.Errored;
            System.IRecorderHasCallerEx.LogRaw(Logger.Error, GetType().Name + " Error:" + Filename + "\nmsg:" + errorMsg + "\nfilesize:" + FileSize + "\ntaskid(old):" + string.Join(";", oldtasklist) + "taskid:" + string.Join(";", TaskIdList));
            MsgBoxEx.ShowNotify(this, title, TaskShow + "\n" + ErrorMsg, type: type);
        }

        /// <summary>
        /// Creates one subclass worker without any position data; BuildRealTransferApiItem sets the
        /// rest.
        /// </summary>
        protected abstract ITransferItem BuildCurrentTransferItem();

        /// <summary>
        /// Called from Start once the item is admitted.
        /// </summary>
        protected abstract void DoTest();

        /// <summary>
        /// Chooses which group's emptying triggers the prompt at the end of StatusChange.
        /// </summary>
        public static AutoShutdownCate AutoShutdownSetting { get; set; }

        /// <summary>
        /// Compares the server's JSON map of key to hash with the local HashMap and collects blocks
        /// whose hash differs or is missing. If none differ, it completes. If they differ, it
        /// re-queues those blocks as timeout blocks, deducts their bytes and resumes in
        /// ReTransferring, unless the same local hashes have now failed three checks in a row.
        /// </summary>
        protected void CheckValidKxhashJson(string taskShowId, string rawData,ref Dictionary<string, HashObj> HashMap,ref Dictionary<string,string> lastHashMap,ref int HashSameCount)
        {
            if (LocalStorage.LogPlus)
            {
                System.IRecorderNoCallerEx.LogFastV(Logger.Info, "check hash:", taskShowId, Filename, rawData, Newtonsoft.Json.JsonConvert.SerializeObject(HashMap));
            }
            var kxhash = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(rawData);
            var list = new List<TransferItemConfig>();
            // Blocks with no server entry are re-queued the same way as mismatched ones.
            foreach (var _hm in HashMap)
            {
                string si;
                if (kxhash.TryGetValue(_hm.Key, out si))
                {
                    var s = _hm.Value;
                    if (s.Value != si)
                    {
                        list.Add(new TransferItemConfig { BlockSize = _hm.Value.BlockSize, Postion = _hm.Value.Position, Index = _hm.Value.BlockIndex });
                    }
                }
                else
                {
                    list.Add(new TransferItemConfig { BlockSize = _hm.Value.BlockSize, Postion = _hm.Value.Position, Index = _hm.Value.BlockIndex });
                }
            }
            // Runs at most twice; the second pass happens only after the list is cleared, and it
            // then takes the completion branch.
            while (true)
            {
                if (list.Count == 0)
                {
                    // Clearing IsReTransferring lets Process raise _maxProgress again.
                    this.IsReTransferring = false;
                    HashMap = null;
                    DoThisCompleted();
                    return;
                }
                // No earlier round to compare with, so the blocks are simply re-queued.
                if (lastHashMap == null)
                {
                    break;
                }
                var sss = false;
                // sss becomes true when any local hash has changed since the previous failed
                // check, which means the data differs and the count starts over.
                foreach (var m in lastHashMap)
                {
                    HashObj ho;
                    if (HashMap.TryGetValue(m.Key, out ho))
                    {
                        if (m.Value != ho.Value)
                        {
                            sss = true;
                            break;
                        }
                    }
                }
                if (sss)
                {
                    HashSameCount = 0;
                    break;
                }
                // Counting from the first check: round 1 has no lastHashMap and the count becomes
                // 1; round 2 with unchanged hashes makes it 2; round 3 with unchanged hashes finds
                // the count at 2, clears the list and completes.
                if (HashSameCount < 2)
                {
                    break;
                }
                System.IRecorderNoCallerEx.LogFastV(Logger.Info, "crc hash error but file same", Filename, string.Join(",", this.TaskIdList));
                list.Clear();
            }
            var sum = list.Sum(m => m.BlockSize);
            var idxs = list.Select(m => m.Index).ToList();

            lock (this)
            {
                // Removes the failed blocks from the finished list and adds them to the
                // front-served timeout list under the item lock.
                this.TransferedBlockIndex.RemoveAll(idxs.Contains);
                this.TimeoutBlockList.AddRange(list);
                ComplatedTransferPostion -= sum;
            }
            HashSameCount = HashSameCount + 1;
            // Snapshot of the local hashes, used next round to tell whether the blocks actually
            // changed.
            lastHashMap = HashMap.ToDictionary(m => m.Key, s => s.Value.Value);
            this.IsReTransferring = true;
            // Setting ReTransferring runs StatusChange, which saves the re-queued state before
            // StartOrContinue starts the workers.
            this.Status = TransferStatus.ReTransferring;
            StartOrContinue();
        }
    }


}
