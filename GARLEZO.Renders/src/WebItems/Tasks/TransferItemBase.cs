/*
 * Runs one chunked file transfer (an upload, a frame download or a zip download) and keeps a
 * static queue of all such transfers. BuildRealTransferApiItem gives the next byte range to an
 * ITransferItem worker. The worker's completion, timeout, cancel and error events come back
 * through OnTransferItemToNext and TransferItemToNext into TransNext, which refills workers up to
 * MaxThreadCount and completes the transfer when none remain. Progress, block cursors and live
 * workers are mirrored into a TransferConfig, which SaveTransferConfig writes as JSON so that
 * BuildFromConfigFile can resume it. Every Status change runs StatusChange, which saves or deletes
 * that file and may start the next waiting transfer of the same direction.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Models.Optionals;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GARLEZO.Renders.WebItems.Tasks
{
	/// <summary>
	/// Subclasses supply the worker factory, the size of each fresh block and the DoTest step that
	/// Start runs once capacity allows. Per-transfer state is guarded by lock(this), and the shared
	/// list by a lock on TransferItemList.
	/// </summary>
	public abstract class TransferItemBase
	{
		private TransferStatus _status = TransferStatus.Unstart;

		/// <summary>
		/// Left empty until RefreshTransferFolder builds it from LocalAppData, the transfer
		/// directory, the user name and the category. BuildFromConfigFile sets it to the loaded
		/// file's directory.
		/// </summary>
		private string transferFolderName = string.Empty;

		/// <summary>
		/// When set, the next StatusChange skips waiting items whose task ids contain this
		/// transfer's first task id, then clears the flag.
		/// </summary>
		internal bool DoHandleAll;

		/// <summary>
		/// Live block workers, read and changed under lock(this). Its count is the current thread
		/// count, and an empty list after a refill means the transfer is done.
		/// </summary>
		protected List<ITransferItem> TransferTItems = new List<ITransferItem>();

		/// <summary>
		/// Sequence number taken from tib_index in the constructor; it is used only in log tags
		/// through CIndexShow.
		/// </summary>
		protected int cindex = 0;

		private static int tib_index = 0;

		/// <summary>
		/// Limit on items in Transfering or Startuping per direction, with uploads and downloads
		/// counted apart, checked by CanNewTransferItem.
		/// </summary>
		public static int TransferItemMax { get; set; } = 1;

		public int MaxThreadCount { get; set; } = 3;

		/// <summary>
		/// Time of creation down to ten-thousandths of a second plus a random 0–999 suffix. It is
		/// passed to every worker of this transfer.
		/// </summary>
		protected string TransferUID = string.Concat(DateTime.Now.ToString("HHmmssffff"), random.Next(0, 1000).ToString());

		/// <summary>
		/// Highest percentage seen while not re-transferring, so Process does not fall back when
		/// completed bytes are reduced for a re-transfer.
		/// </summary>
		private double _maxProgress;

		/// <summary>
		/// Indexes of blocks that finished successfully. It is saved as CompleteBlockList, and
		/// CheckValidKxhashJson removes indexes whose hashes failed.
		/// </summary>
		protected List<int> TransferedBlockIndex = new List<int>();

		/// <summary>
		/// begintime and endtime bound the span that SaveTransferConfig adds to UsedTimespan.
		/// </summary>
		private DateTime begintime;

		/// <summary>
		/// True once a config file exists on disk or was loaded; DoClearItem saves items that are
		/// still false.
		/// </summary>
		private bool saved;

		private DateTime endtime;

		private List<long> taskidlist;

		/// <summary>
		/// First list ever given to TaskIdList, kept for the error log in DoError.
		/// </summary>
		private List<long> oldtasklist;

		/// <summary>
		/// Byte ranges to send again before any fresh block. They come from timeouts, pause cancels
		/// and hash mismatches, and are saved with the config.
		/// </summary>
		protected List<TransferItemConfig> TimeoutBlockList = new List<TransferItemConfig>();

		/// <summary>
		/// Window bounds for AddTimeSpanToList: no decision before 10 samples, and at most 20 kept.
		/// </summary>
		protected const int MaxRecordCount = 20;

		protected const int MinRecordCount = 10;

		/// <summary>
		/// A sample above 100 seconds counts as slow; one below 35 seconds counts as fast.
		/// </summary>
		protected const int MaxUsedTimeSpanToLowerBlock = 100;

		protected const int MinUsedTimeSpanToUpperBlock = 35;

		/// <summary>
		/// Shares of the window needed to halve (more than 0.4 slow) or double (more than 0.8 fast)
		/// the block size.
		/// </summary>
		protected const double HasProcToDoLower = 0.4;

		protected const double HasProcToDoUpper = 0.8;

		/// <summary>
		/// Block size bounds in the caller's unit; 80 halved seven times gives exactly 0.625.
		/// </summary>
		protected const decimal MaxBlockSize = 80m;

		protected const decimal MinBlockSize = 625m / 1000m;

		private bool IsStatusChanging;

		/// <summary>
		/// Bytes of blocks finished successfully, or the reached position after a pause cancel. It
		/// is the base that worker offsets are added to for progress.
		/// </summary>
		private long ComplatedTransferPostion;

		private long np;

		/// <summary>
		/// Index of the next fresh block; -1 means every fresh range has been handed out.
		/// </summary>
		private long NextTransferIndex;

		/// <summary>
		/// Per-block timing records, saved with the config and logged once the transfer completes.
		/// </summary>
		private List<TransferRecordModel> RecordList;

		protected const string CateUploadTask = "upload";

		protected const string CateDownloadFrame = "downloadframe";

		protected const string CateDownloadZip = "downloadzip";

		/// <summary>
		/// Set when a transfer is loaded from disk, so TransferToConfigPrivate keeps the loaded
		/// config until StartOrContinue has rebuilt its workers from it.
		/// </summary>
		private bool notsavedconfig;

		/// <summary>
		/// Set by LogoutToPaused and cleared by LoginCompleted; while set, StatusChange only saves
		/// and raises no events nor starts queued items.
		/// </summary>
		private static bool IsAllPausing = false;

		private static Random random = new Random();

		/// <summary>
		/// Registry of every transfer; each constructor adds itself, and StatusChange removes
		/// finished ones.
		/// </summary>
		private static List<TransferItemBase> _transferItemList = new List<TransferItemBase>();

		/// <summary>
		/// 0 or 1, swapped with Interlocked so that at most one background delete loop per instance
		/// runs at a time.
		/// </summary>
		private int _deleteTransferConfigScheduled;

		protected abstract ITransferItem BuildCurrentTransferItem();

		/// <summary>
		/// Size in bytes of the next fresh block; it also caps the slice taken from a timeout
		/// range.
		/// </summary>
		protected abstract long GetNextBlockSize();

		protected abstract void DoTest();

		public static AutoShutdownCate AutoShutdownSetting { get; set; }

		internal string CIndexShow()
		{
			return string.Format("[ci:{0}]", cindex);
		}

		public double Speed { get; private set; }

		public bool IsReTransferring { get; private set; }

		/// <summary>
		/// Percentage from completed bytes over FileSize; for example, 50 of 200 bytes gives 25.
		/// The result is capped at 95 while verifying, re-transferring or completing, at 90 for
		/// uploads in other non-final states, and set to 100 once Completed.
		/// </summary>
		public double Process
		{
			get
			{
				double percent = CalcCompletedBlockProcess() * 100.0 / this.FileSize;
				if (percent > this._maxProgress && !IsReTransferring)
				{
					this._maxProgress = percent;
				}
				switch (Status)
				{
				case TransferStatus.Verifying:
					return Math.Min(_maxProgress, 95.0);
				case TransferStatus.ReTransferring:
					return Math.Min(_maxProgress, 95.0);
				case TransferStatus.Completed:
					return 100.0;
				case TransferStatus.Completing:
					return Math.Min(_maxProgress, 95.0);
				default:
					if (Cate == TransferType.Upload || Cate == TransferType.UploadQuic)
					{
						return Math.Min(_maxProgress, 90.0);
					}
					return Math.Min(_maxProgress, 100.0);
				}
			}
		}

		public bool IsBusy { get; private set; }

		public int Priority { get; set; }

		public long UsedTimespan { get; set; }

		public event EventHandler StatusChanged;

		protected virtual void OnTransferCompleted()
		{
		}

		/// <summary>
		/// Sums ComplatedTransferPostion with each worker's OffsetPosition, the bytes moved inside
		/// blocks still in flight. It also sets IsBusy, and logs when the total passes FileSize.
		/// </summary>
		protected virtual long CalcCompletedBlockProcess()
		{
			long completedBytes = 0L;
			completedBytes += this.ComplatedTransferPostion;
			Dictionary<int, bool> busyMap = new Dictionary<int, bool>();
			string ct = "";
			lock (this)
			{
				bool allBusy = false;
				if (TransferTItems.Count > 0)
				{
					ct = TransferTItems.Count + "complate:" + this.ComplatedTransferPostion;
					// IsBusy ends true only if at least one worker exists and every worker reports
					// busy.
					allBusy = true;
					foreach (ITransferItem transferTItem in TransferTItems)
					{
						completedBytes += transferTItem.OffsetPosition;
						ct = ct + "," + transferTItem.BlockIndex + ":" + transferTItem.StartPosition.ToShowSizeText() + transferTItem.BlockSize.ToShowSizeText() + ":" + transferTItem.OffsetPosition;
						busyMap[transferTItem.ThreadIndex] = transferTItem.IsBusy;
						if (!transferTItem.IsBusy)
						{
							allBusy = false;
						}
					}
				}
				this.IsBusy = allBusy;
			}
			// busyMap is keyed by ThreadIndex, so this logs when some workers are busy but not
			// all.
			if (!IsBusy && busyMap.Values.Contains(true))
			{
				IRecorderNoCallerEx.LogFastV(Logger.Error, "task busy info:", String.Join(",", TaskIdList), JsonConvert.SerializeObject(busyMap));
			}
			if (completedBytes > this.FileSize)
			{
				IRecorderNoCallerEx.LogFastV(Logger.Error, ">100%", String.Join(",", TaskIdList), CIndexShow(), completedBytes, this.FileSize, this.ComplatedTransferPostion, ct);
			}
			return completedBytes;
		}

		/// <summary>
		/// Setting the same value does nothing. A real change is logged, stored, and then
		/// StatusChange runs, which saves or deletes the config and may start another transfer.
		/// </summary>
		public TransferStatus Status
		{
			get
			{
				return _status;
			}
			protected set
			{
				if (_status != value)
				{
					IRecorderHasCallerEx.LogFast(Logger.Info, "status changed", new LoggerArgs(StatusChangeLogOutput(value, _status).ToArray()));
					_status = value;
					StatusChange();
				}
			}
		}

		public TransferType Cate { get; protected set; }

		public string TransferConfigFilename { get; protected set; }

		public long FileSize { get; set; }

		public string Filename { get; set; }

		public TransferConfig TransferConfig { get; protected set; }

		public bool FirstInThis { get; set; } = true;


		public string TaskName { get; set; }

		public List<string> ShowIdList { get; set; }

		public string ErrorMsg { get; private set; }

		/// <summary>
		/// The first assignment, while the backing list is still null, is also kept in oldtasklist;
		/// later assignments replace only the current list.
		/// </summary>
		public List<long> TaskIdList
		{
			get
			{
				return taskidlist;
			}
			set
			{
				if (taskidlist == null)
				{
					oldtasklist = value;
				}
				taskidlist = value;
			}
		}

		public string TaskShow { get; set; }

		public int LoginIndex { get; internal set; }

		public static TransferOrderCategory TransferOrderCategory { get; private set; }

		public static bool IsUploadBuildHash { get; set; }

		public static bool IsDownloadBuildHash { get; set; }

		public static bool HideTransferProcess { get; internal set; }

		/// <summary>
		/// Values 1 to 3 are cast directly; anything else, such as 0 or 4, falls back to
		/// UploadFirst.
		/// </summary>
		public static void ChangeTransferOrderCate(int cate)
		{
			if (cate < 1 || cate > 3)
			{
				TransferOrderCategory = TransferOrderCategory.UploadFirst;
			}
			else
			{
				TransferOrderCategory = (TransferOrderCategory)cate;
			}
		}

		public bool MustDelete { get; set; }

		public int? DataCenter { get; set; }

		public static event EventHandler Static_StatusChanged;

		public static event EventHandler Static_NewTransferTask;

		public static event EventHandler<TransferItemBase> Static_FolderAuthErrored;

		public static IReadOnlyList<TransferItemBase> TransferItemList => _transferItemList;

		public int Server { get; set; }

		/// <summary>
		/// Removes every item of the given login index and returns how many went. Each item the
		/// predicate visits is saved first if it was never saved, including items that stay.
		/// </summary>
		protected static int DoClearItem(int loginindex)
		{
			lock (TransferItemList)
			{
				return _transferItemList.RemoveAll(m => {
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

		protected virtual List<object> StatusChangeLogOutput(TransferStatus newvalue, TransferStatus oldvalue)
		{
			return new List<object>
			{
				CIndexShow(),
				this.Cate.ToString(),
				oldvalue.ToString(),
				">",
				newvalue.ToString(),
				"taskids",
				String.Join(",", TaskIdList)
			};
		}

		/// <summary>
		/// Byte offset where the next fresh block starts; each change is logged with the old and
		/// new value.
		/// </summary>
		private long NextTransferPosition
		{
			get
			{
				return np;
			}
			set
			{
				IRecorderNoCallerEx.LogFastV(Logger.Info, "NextTransferPosition changed:", String.Join(",", TaskIdList), np, value);
				np = value;
			}
		}

		/// <summary>
		/// Picks the work in this order: a saved worker config when resuming, else the head of
		/// TimeoutBlockList, else the next fresh block. The new worker is added to TransferTItems
		/// and its events are wired before it starts.
		/// </summary>
		protected virtual ITransferItem BuildRealTransferApiItem(TransferItemConfig itemConfig, int threadindex)
		{
			// Null means nothing is left to hand out; TransNext then logs it, and with no workers
			// left it completes the transfer.
			if (NextTransferIndex == -1L && TimeoutBlockList.Count == 0 && itemConfig == null)
			{
				return null;
			}
			ITransferItem transferItem = this.BuildCurrentTransferItem();
			transferItem.ThreadIndex = threadindex;
			transferItem.Server = Server;
			transferItem.TransferItemBase = this;
			transferItem.DataCenter = DataCenter;
			transferItem.TransferUID = TransferUID;
			transferItem.OffsetPosition = 0L;
			if (itemConfig == null)
			{
				transferItem.BlockSize = GetNextBlockSize();
				if (TimeoutBlockList.Count > 0)
				{
					TransferItemConfig transferItemConfig = TimeoutBlockList[0];
					transferItem.StartPosition = transferItemConfig.Postion;
					transferItem.BlockIndex = transferItemConfig.Index;
					// A long timeout range is sliced. For example, a 10 MB range at 0 with a next
					// size of 4 MB gives this worker 0–4 MB, and the range becomes 6 MB at 4 MB
					// with the same block index.
					if (transferItemConfig.BlockSize > transferItem.BlockSize)
					{
						transferItemConfig.BlockSize -= transferItem.BlockSize;
						transferItemConfig.Postion += transferItem.BlockSize;
					}
					else
					{
						// The rest fits in one block, so the worker takes the whole range and the
						// entry is dropped.
						transferItem.BlockSize = transferItemConfig.BlockSize;
						TimeoutBlockList.RemoveAt(0);
					}
					IRecorderHasCallerEx.LogFast(Logger.Info, "【传输重试】超时块重新传输", new LoggerArgs("任务ID:" + String.Join(",", TaskIdList), "起始位置:" + transferItem.StartPosition.ToShowSizeText(), string.Format("块索引:{0}", transferItem.BlockIndex), "块大小:" + transferItem.BlockSize.ToShowSizeText(), string.Format("线程:{0}", transferItem.ThreadIndex)));
				}
				else
				{
					transferItem.BlockIndex = (int)NextTransferIndex;
					transferItem.StartPosition = NextTransferPosition;
					// The final block is cut to the file end. For example, FileSize 10 with the
					// position at 8 and a size of 4 gives a block of 2, and the index becomes -1.
					if (NextTransferPosition + transferItem.BlockSize > FileSize)
					{
						NextTransferIndex = -1L;
						transferItem.BlockSize = FileSize - NextTransferPosition;
					}
					else
					{
						NextTransferIndex++;
						NextTransferPosition += transferItem.BlockSize;
						IRecorderHasCallerEx.LogFast(Logger.Info, "【传输进度】开始新块传输", new LoggerArgs("任务ID:" + String.Join(",", TaskIdList), "起始位置:" + transferItem.StartPosition.ToShowSizeText(), string.Format("块索引:{0}", transferItem.BlockIndex), "块大小:" + transferItem.BlockSize.ToShowSizeText(), string.Format("线程:{0}", transferItem.ThreadIndex)));
						// A block ending exactly at FileSize also ends fresh allocation.
						if (FileSize == NextTransferPosition)
						{
							NextTransferIndex = -1L;
						}
					}
				}
			}
			else
			{
				// Resume keeps the worker's saved offset, so progress still counts the bytes it
				// had already moved.
				transferItem.StartPosition = itemConfig.Postion;
				transferItem.BlockSize = itemConfig.BlockSize;
				transferItem.BlockIndex = itemConfig.Index;
				transferItem.OffsetPosition = itemConfig.OffsetPosition;
			}
			// Added before Start, so event handlers that fire early find the worker in
			// TransferTItems.
			TransferTItems.Add(transferItem);
			transferItem.TransferCompleted += TransferItem_TransferCompleted;
			transferItem.TransferTimeout += TransferItem_TransferTimeout;
			transferItem.ProcessChanged += TransferItem_ProcessChanged;
			transferItem.TransferErrored += TransferItem_TransferErrored;
			transferItem.TransferCancel += TransferItem_TransferCancel;
			transferItem.Start();
			return transferItem;
		}

		/// <summary>
		/// An upload CLI worker cancelled while pausing or paused turns the rest of the file into
		/// one timeout range. For example, a start of 4 MB plus an offset of 1 MB in a 10 MB file
		/// gives a 5 MB range at 5 MB, and completed bytes set to 5 MB. The worker is then retired
		/// as failed.
		/// </summary>
		protected void TransferItem_TransferCancel(object sender, EventArgs e)
		{
			UploadCliTask uploadCliTask = sender as UploadCliTask;
			if (uploadCliTask != null && (this.Status == TransferStatus.Pausing || this.Status == TransferStatus.Paused))
			{
				long reachedPosition = uploadCliTask.StartPosition + uploadCliTask.OffsetPosition;
				if (reachedPosition < 0)
				{
					reachedPosition = 0L;
				}
				if (reachedPosition > this.FileSize)
				{
					reachedPosition = this.FileSize;
				}
				lock (this)
				{
					this.TimeoutBlockList.Clear();
					this.TimeoutBlockList.Add(new TransferItemConfig
					{
						Postion = reachedPosition,
						OffsetPosition = 0L,
						Index = uploadCliTask.BlockIndex,
						BlockSize = Math.Max(0L, this.FileSize - reachedPosition)
					});
					this.ComplatedTransferPostion = reachedPosition;
				}
			}
			TransferItemToNext(sender, suc: false);
		}

		/// <summary>
		/// Does nothing once this transfer has left the shared list. Otherwise it drops the worker,
		/// records the block on success and, when the last worker is gone, turns Pausing into
		/// Paused. It then calls TransNext, which returns early in paused or final states.
		/// </summary>
		private void TransferItemToNext(object sender, bool suc)
		{
			ITransferItem transferItem = sender as ITransferItem;
			if (!_transferItemList.Contains(this))
			{
				IRecorderHasCallerEx.LogFast(Logger.Info, "transfer block next canceld", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList), transferItem.BlockIndex, Thread.CurrentThread.ManagedThreadId, suc.ToString()));
				return;
			}
			transferItem.LastProcessChange();
			int remainingCount = 0;
			IRecorderHasCallerEx.LogFast(Logger.Info, "transfer block next", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList), transferItem.BlockIndex, Thread.CurrentThread.ManagedThreadId, suc.ToString()));
			lock (this)
			{
				TransferTItems.Remove(transferItem);
				if (suc)
				{
					TransferedBlockIndex.Add(transferItem.BlockIndex);
					IRecorderHasCallerEx.LogFast(Logger.Info, "transfer block complated", new LoggerArgs(CIndexShow(), transferItem.BlockIndex, Cate.ToString(), String.Join(",", TaskIdList), transferItem.BlockIndex, Thread.CurrentThread.ManagedThreadId, suc.ToString()));
				}
				remainingCount = TransferTItems.Count;
			}
			if (remainingCount == 0)
			{
				if (this.Status == TransferStatus.Pausing)
				{
					this.Status = TransferStatus.Paused;
				}
				IRecorderHasCallerEx.LogFast(Logger.Info, "TransferTItems.Count = 0", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList), Thread.CurrentThread.ManagedThreadId, suc.ToString()));
			}
			if (this.Status == TransferStatus.Paused)
			{
				// Saved here because the Paused status may already have been set when an earlier
				// worker drained.
				SaveTransferConfig();
			}
			TransNext(transferItem.ThreadIndex);
		}

		/// <summary>
		/// Error code 0 shows a general error; code 1 marks the transfer Errored and raises
		/// Static_FolderAuthErrored; other codes are ignored here.
		/// </summary>
		private void TransferItem_TransferErrored(object sender, EventArgs e)
		{
			ITransferItem transferItem = (ITransferItem)sender;
			if (transferItem.ErrorCode == 0)
			{
				DoError(transferItem.ErrorMsg, "传输出错", "unkown");
			}
			else if (transferItem.ErrorCode == 1)
			{
				Status = TransferStatus.Errored;
				Static_FolderAuthErrored?.Invoke(this, this);
			}
		}

		/// <summary>
		/// Speed is the sum of the live workers' speeds, taken under the lock.
		/// </summary>
		private void TransferItem_ProcessChanged(object sender, EventArgs e)
		{
			double totalSpeed = 0.0;
			StringBuilder stringBuilder = new StringBuilder();
			lock (this)
			{
				foreach (ITransferItem transferTItem in TransferTItems)
				{
					totalSpeed += transferTItem.Speed;
					stringBuilder.Append(string.Format("{0},{1};", transferTItem.BlockIndex, transferTItem.Speed.ToShowSizeText()));
				}
			}
			IRecorderHasCallerEx.LogFast(Logger.Info, "process changed show:", new LoggerArgs(stringBuilder.ToString()));
			Speed = totalSpeed;
		}

		/// <summary>
		/// Each new item gets a priority one above the current highest; for example, existing
		/// priorities 3 and 5 give 6. An empty list leaves 0.
		/// </summary>
		public TransferItemBase()
		{
			lock (TransferItemList)
			{
				cindex = tib_index++;
				if (_transferItemList.Count > 0)
				{
					Priority = _transferItemList.Max(m => m.Priority) + 1;
				}
				_transferItemList.Add(this);
			}
			this.RecordList = new List<TransferRecordModel>();
		}

		/// <summary>
		/// A transfer with no task ids is stopped at once. Otherwise NewTaskCreated decides whether
		/// it may run now; if not, it stays Waiting until StatusChange or AllStart starts it again.
		/// </summary>
		public virtual void Start()
		{
			if (this.TaskIdList.Count == 0)
			{
				this.Stop();
				return;
			}
			if (this.NewTaskCreated())
			{
				this.DoTest();
			}
		}

		/// <summary>
		/// Stopped is a final status, so StatusChange deletes the config file and removes the item
		/// from the list.
		/// </summary>
		public void Stop()
		{
			this.StopCliTransferItems();
			this.Status = TransferStatus.Stopped;
		}

		/// <summary>
		/// Stamps endtime, then returns in Stopped, Pausing, Paused or Errored. It asks
		/// TransferProcessService whether this direction may continue and marks the transfer
		/// Errored if not. Otherwise it saves progress, refills the free worker slots and completes
		/// when nothing is running.
		/// </summary>
		protected void TransNext(int currentindex)
		{
			this.endtime = DateTime.Now;
			if (this.Status == TransferStatus.Stopped || this.Status == TransferStatus.Pausing || this.Status == TransferStatus.Paused || this.Status == TransferStatus.Errored)
			{
				IRecorderHasCallerEx.LogFast(Logger.Info, "tranfser stopped:", new LoggerArgs(this.Status, String.Join(",", TaskIdList)));
				return;
			}
			if (Cate == TransferType.Upload || Cate == TransferType.UploadQuic)
			{
				if (!TransferProcessService.CanNextUpload(TaskIdList))
				{
					Status = TransferStatus.Errored;
					return;
				}
			}
			else if (Cate == TransferType.Download && !TransferProcessService.CanNextDownload(TaskIdList))
			{
				Status = TransferStatus.Errored;
				return;
			}
			SaveTransferConfig();
			lock (this)
			{
				if (TransferTItems.Count < MaxThreadCount)
				{
					int count = TransferTItems.Count;
					// Thread indexes start at currentindex. For example, MaxThreadCount 3 with one
					// worker left and currentindex 2 tries indexes 2 and 3.
					for (int i = 0; i < MaxThreadCount - count; i++)
					{
						if (BuildRealTransferApiItem(null, currentindex + i) == null)
						{
							IRecorderHasCallerEx.LogFast(Logger.Info, "trans next record 1:", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList), TransferTItems.Count, Thread.CurrentThread.ManagedThreadId.ToString()));
						}
					}
				}
				// No worker after the refill means every range is done; DoThisCompleted is
				// virtual, so a subclass can verify before Completed.
				if (TransferTItems.Count == 0)
				{
					IRecorderHasCallerEx.LogFast(Logger.Info, "trans next record X:", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList), TransferTItems.Count, Thread.CurrentThread.ManagedThreadId.ToString()));
					DoThisCompleted();
				}
			}
		}

		protected virtual void DoThisCompleted()
		{
			Status = TransferStatus.Completed;
		}

		/// <summary>
		/// Sets Transfering, rebuilds one worker for each saved item config and clears the saved
		/// items. It then turns off notsavedconfig so later saves come from live state, and fills
		/// the remaining slots through TransNext(0).
		/// </summary>
		protected void StartOrContinue()
		{
			if (this.Status == TransferStatus.Stopped || this.Status == TransferStatus.Pausing || this.Status == TransferStatus.Paused)
			{
				IRecorderHasCallerEx.LogFast(Logger.Info, "tranfser stopped:", new LoggerArgs(this.Status, String.Join(",", TaskIdList)));
				return;
			}
			begintime = DateTime.Now;
			this.Status = TransferStatus.Transfering;
			// Only creates a config when none exists; a loaded transfer already has one, since
			// notsavedconfig makes this call a no-op.
			if (TransferConfig == null)
			{
				this.TransferToConfigPrivate();
			}
			if (TransferConfig.Items == null)
			{
				TransferConfig.Items = new List<TransferItemConfig>();
				IRecorderHasCallerEx.LogFast(Logger.Info, "transferitembase continue config empty:", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList)));
			}
			else
			{
				List<string> list = new List<string>();
				lock (this)
				{
					int threadIndex = 0;
					foreach (TransferItemConfig itemConfig in TransferConfig.Items)
					{
						ITransferItem transferItem = BuildRealTransferApiItem(itemConfig, threadIndex++);
						if (transferItem == null)
						{
							IRecorderHasCallerEx.LogFast(Logger.Info, "build transfer null:", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList)));
							continue;
						}
						string item = $"{transferItem.BlockIndex}:{transferItem.StartPosition}";
						list.Add(item);
					}
				}
				IRecorderHasCallerEx.LogFast(Logger.Info, "transferitembase continue config items:", new LoggerArgs(CIndexShow(), Cate.ToString(), String.Join(",", TaskIdList), string.Join(",", list)));
				// Cleared because these entries are now live workers; the next save writes them
				// again from TransferTItems.
				TransferConfig.Items.Clear();
			}
			notsavedconfig = false;
			this.TransNext(0);
		}

		private void TransferItem_TransferCompleted(object sender, EventArgs e)
		{
			OnTransferItemToNext(sender as ITransferItem, succeeded: true);
		}

		/// <summary>
		/// The whole block, from its start, is queued again, and the worker is retired as failed,
		/// so completed bytes do not grow.
		/// </summary>
		private void TransferItem_TransferTimeout(object sender, EventArgs e)
		{
			ITransferItem transferItem = sender as ITransferItem;
			lock (this)
			{
				TransferItemConfig item = new TransferItemConfig
				{
					BlockSize = transferItem.BlockSize,
					Index = transferItem.BlockIndex,
					Postion = transferItem.StartPosition
				};
				TimeoutBlockList.Add(item);
			}
			IRecorderHasCallerEx.LogFast(Logger.Info, "transfer timeout:", new LoggerArgs(transferItem.StartPosition.ToShowSizeText(), String.Join(",", TaskIdList), transferItem.ThreadIndex, transferItem.BlockIndex, transferItem.BlockSize.ToShowSizeText()));
			OnTransferItemToNext(transferItem, succeeded: false);
		}

		/// <summary>
		/// Adapts the shared block size from HTTP durations in whole seconds. Nothing happens until
		/// 10 samples exist, and only the last 20 are kept. The thresholds are
		/// MinRecordCount, MaxRecordCount, MaxUsedTimeSpanToLowerBlock,
		/// MinUsedTimeSpanToUpperBlock, HasProcToDoLower and HasProcToDoUpper.
		/// </summary>
		protected static void AddTimeSpanToList(ref List<decimal> ints, ITransferItem transfer, ref decimal blocksize, int dc, bool upload)
		{
			// Samples are whole seconds. For example, 10 samples with 5 above 100 gives 5 > 4, so
			// 8 halves to 4. With 9 below 35, 9 > 8, so it doubles up to a cap of 80. The cap
			// drops to 20 when the reported speed is 1–10 and to 40 when it is 11–20; a speed of 0
			// leaves 80.
			lock (ints)
			{
				ints.Add((int)transfer.HttpUsingTime.TotalSeconds);
				if (ints.Count < MinRecordCount)
				{
					return;
				}
				// One sample is added per call, so removing one keeps the window at 20.
				if (ints.Count > MaxRecordCount)
				{
					ints.RemoveAt(0);
				}
				int fastCount = 0;
				int slowCount = 0;
				foreach (decimal s in ints)
				{
					if (s > MaxUsedTimeSpanToLowerBlock)
					{
						slowCount++;
					}
					if (s < MinUsedTimeSpanToUpperBlock)
					{
						fastCount++;
					}
				}
				bool? bigger = null;
				bool changed = false;
				// The slow test wins when both could hold; block size never goes below the minimum
				// through halving.
				if (slowCount > HasProcToDoLower * ints.Count)
				{
					bigger = false;
					if (blocksize > MinBlockSize)
					{
						blocksize /= 2m;
						changed = true;
					}
				}
				else if (fastCount > HasProcToDoUpper * ints.Count)
				{
					decimal cap = MaxBlockSize;
					int transferSpeed = TransferProcessService.GetTransferSpeed(dc, upload);
					if (transferSpeed != 0)
					{
						if (transferSpeed <= 10 && cap > 20m)
						{
							cap = 20m;
						}
						else if (transferSpeed <= 20 && cap > 40m)
						{
							cap = 40m;
						}
					}
					bigger = true;
					if (blocksize < cap)
					{
						blocksize *= 2m;
						changed = true;
					}
				}
				if (bigger.HasValue)
				{
					// After any decision the window is cleared, so the next change needs 10 fresh
					// samples, even when the size was already at a bound.
					ints.Clear();
					IRecorderNoCallerEx.LogFastV(Logger.Info, "blocksize to changed", upload ? "upload" : "download", bigger.Value ? "bigger" : "smaller", blocksize.ToString("F2"), changed);
				}
			}
		}

		/// <summary>
		/// Records the block's timing and, on success only, adds the full block size to completed
		/// bytes before the worker is retired.
		/// </summary>
		protected virtual void OnTransferItemToNext(ITransferItem sender, bool succeeded)
		{
			lock (this)
			{
				long blockSize = sender.BlockSize;
				RecordList.Add(new TransferRecordModel
				{
					Index = sender.BlockIndex,
					BeginTime = sender.BeginTime,
					EndTime = DateTime.Now,
					Size = (int)blockSize
				});
				if (succeeded)
				{
					ComplatedTransferPostion += blockSize;
				}
			}
			TransferItemToNext(sender, succeeded);
		}

		/// <summary>
		/// Sets ErrorMsg before Errored, so StatusChange and any listeners see the message; the
		/// notice is shown after that.
		/// </summary>
		protected void DoError(string errorMsg, string title, string type)
		{
			ErrorMsg = errorMsg;
			Status = TransferStatus.Errored;
			IRecorderHasCallerEx.LogRaw(Logger.Error, GetType().Name + " Error:" + Filename + "\nmsg:" + errorMsg + "\nfilesize:" + FileSize + "\ntaskid(old):" + string.Join(";", oldtasklist) + "taskid:" + string.Join(";", TaskIdList));
			MsgBoxEx.ShowNotify(this, title, TaskShow + "\n" + ErrorMsg, BoxCategory.OkOrCancel, null, 0, delay: -1L, type);
		}

		/// <summary>
		/// Returns false while IsStatusChanging is set, which StatusChange clears. If Status is
		/// already Pausing, the setter does nothing, so the flag stays set and later calls return
		/// false until the next status change. Paused is reached later, when the last worker
		/// drains.
		/// </summary>
		public bool Pause()
		{
			IRecorderHasCallerEx.LogFast(Logger.Info, "tranfser paused:", new LoggerArgs(this.Status, String.Join(",", TaskIdList)));
			if (this.IsStatusChanging)
			{
				return false;
			}
			if (Status == TransferStatus.Paused)
			{
				return true;
			}
			this.IsStatusChanging = true;
			this.Status = TransferStatus.Pausing;
			this.StopCliTransferItems();
			return true;
		}

		/// <summary>
		/// Only UploadCliTask workers are stopped. A snapshot is taken under the lock and stopped
		/// outside it, and each failure is logged without stopping the rest.
		/// </summary>
		private void StopCliTransferItems()
		{
			List<UploadCliTask> list = null;
			lock (this)
			{
				if (TransferTItems.Count == 0)
				{
					return;
				}
				list = TransferTItems.OfType<UploadCliTask>().ToList();
			}
			foreach (UploadCliTask item in list)
			{
				try
				{
					item.Stop();
				}
				catch (Exception ex)
				{
					IRecorderHasCallerEx.LogFast(Logger.Error, "【上传引擎二】停止子传输失败", new LoggerArgs("任务ID:" + String.Join(",", this.TaskIdList), "异常:" + ex.Message));
				}
			}
		}

		/// <summary>
		/// In a final state, or when MustDelete is set, the config file is deleted instead of
		/// written. Otherwise the config is rebuilt from live state and written over the old file.
		/// IO and access errors are ignored, leaving saved unchanged.
		/// </summary>
		protected void SaveTransferConfig()
		{
			if (this.Status == TransferStatus.Completed || this.Status == TransferStatus.Stopped || this.Status == TransferStatus.Errored || MustDelete)
			{
				RemoveTransferConfig();
				return;
			}
			RefreshTransferFolder();
			TransferToConfigPrivate();
			lock (this)
			{
				// For example, a begintime of 10:00:00 and an endtime of 10:00:05 add 5000 ms and
				// reset begintime. A later save with the same endtime adds nothing, because
				// endtime is then before begintime.
				if (endtime >= begintime)
				{
					long elapsedMs = (int)(endtime - begintime).TotalMilliseconds;
					UsedTimespan += elapsedMs;
					begintime = DateTime.Now;
				}
				try
				{
					using (FileStream fileStream = new FileStream(Path.Combine(transferFolderName, TransferConfigFilename), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
					{
						using (StreamWriter streamWriter = new StreamWriter(fileStream))
						{
							streamWriter.Write(JsonConvert.SerializeObject(TransferConfig));
						}
					}
					saved = true;
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		/// <summary>
		/// Without a running app or a logged-in user the folder stays unresolved; a save then asks
		/// for Pausing, while a delete just returns.
		/// </summary>
		private void RefreshTransferFolder(bool isremove = false)
		{
			if (string.IsNullOrEmpty(transferFolderName))
			{
				System.Windows.Application current = System.Windows.Application.Current;
				IRenderApp app = ((current != null) ? current.GetApp() : null);
				if (app == null)
				{
					if (!isremove)
					{
						Status = TransferStatus.Pausing;
					}
					return;
				}
				string username = app.CurrentUser?.Username;
				if (username == null)
				{
					if (!isremove)
					{
						Status = TransferStatus.Pausing;
					}
					return;
				}
				string value = "";
				// One subfolder per category; UploadQuic shares the upload folder.
				switch (Cate)
				{
				case TransferType.Upload:
				case TransferType.UploadQuic:
					value = "upload";
					break;
				case TransferType.Download:
					value = "downloadframe";
					break;
				case TransferType.DownloadZip:
					value = "downloadzip";
					break;
				}
				transferFolderName = Path.Combine(app.LocalAppData, ConstText.Folder_TransferDirName, username, value);
			}
			if (!Directory.Exists(transferFolderName))
			{
				Directory.CreateDirectory(transferFolderName);
			}
		}

		protected void RemoveTransferConfig()
		{
			RefreshTransferFolder(isremove: true);
			if (!string.IsNullOrEmpty(transferFolderName) && !string.IsNullOrEmpty(TransferConfigFilename))
			{
				string path = Path.Combine(transferFolderName, TransferConfigFilename);
				TryDeleteTransferConfigBestEffort(path);
			}
		}

		/// <summary>
		/// Tries three deletes 30 ms apart under the lock. If the file still exists, a single
		/// background task retries up to 20 times 200 ms apart, about 4 seconds, and logs when all
		/// of them fail.
		/// </summary>
		private void TryDeleteTransferConfigBestEffort(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return;
			}
			lock (this)
			{
				for (int i = 0; i < 3; i++)
				{
					try
					{
						File.Delete(path);
						return;
					}
					catch (IOException)
					{
						Thread.Sleep(30);
					}
					catch (UnauthorizedAccessException)
					{
						Thread.Sleep(30);
					}
				}
			}
			if (Interlocked.Exchange(ref _deleteTransferConfigScheduled, 1) == 1)
			{
				return;
			}
			Task.Run(async delegate
			{
				for (int i = 0; i < 20; i++)
				{
					try
					{
						File.Delete(path);
						return;
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
					await Task.Delay(200).ConfigureAwait(continueOnCapturedContext: false);
				}
				IRecorderHasCallerEx.LogFast(Logger.Error, "transfer config delete failed", new LoggerArgs(path));
				Interlocked.Exchange(ref _deleteTransferConfigScheduled, 0);
			});
		}

		/// <summary>
		/// Returns null for a missing file, unreadable JSON or a category other than Upload,
		/// Download or DownloadZip. Sharing and access errors are retried every 30 ms with no
		/// limit. A built item has already joined the shared list through its constructor.
		/// </summary>
		public static TransferItemBase BuildFromConfigFile(string config, int loginindex)
		{
			if (!File.Exists(config))
			{
				return null;
			}
			TransferConfig transferConfig = null;
			while (true)
			{
				try
				{
					using (FileStream fileStream = new FileStream(config, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
					{
						using (StreamReader streamReader = new StreamReader(fileStream))
						{
							string text = streamReader.ReadToEnd();
							// Parse errors are swallowed, leaving transferConfig null, so the
							// method returns null.
							try
							{
								transferConfig = JsonConvert.DeserializeObject<TransferConfig>(text);
								IRecorderHasCallerEx.LogFast(Logger.Info, "load transfer:", new LoggerArgs(text));
							}
							catch (Exception)
							{
							}
						}
					}
				}
				catch (FileNotFoundException)
				{
					return null;
				}
				catch (IOException)
				{
					Thread.Sleep(30);
					continue;
				}
				catch (UnauthorizedAccessException)
				{
					Thread.Sleep(30);
					continue;
				}
				break;
			}
			if (transferConfig == null)
			{
				return null;
			}
			TransferItemBase transferItemBase = null;
			switch (transferConfig.Cate)
			{
			case TransferType.Upload:
				transferItemBase = new UploadTask();
				break;
			case TransferType.Download:
				transferItemBase = new DownloadFrame();
				break;
			case TransferType.DownloadZip:
				transferItemBase = new DownloadZip();
				break;
			}
			if (transferItemBase != null)
			{
				// Marked saved because the file exists; notsavedconfig keeps this loaded config
				// from being rebuilt before the workers resume.
				transferItemBase.saved = true;
				transferItemBase.LoginIndex = loginindex;
				transferItemBase.FirstInThis = false;
				transferItemBase.TransferConfig = transferConfig;
				transferItemBase.transferFolderName = Path.GetDirectoryName(config);
				transferItemBase.TransferConfigFilename = Path.GetFileName(config);
				transferItemBase.notsavedconfig = true;
				transferItemBase.ConfigToTransfer();
			}
			return transferItemBase;
		}

		/// <summary>
		/// Copies the saved fields back into the transfer. A saved priority of 0 keeps the
		/// constructor's value. The block cursors are restored only when Version is above 0;
		/// otherwise fresh blocks start again from byte 0 at index 0.
		/// </summary>
		protected virtual void ConfigToTransfer()
		{
			Cate = TransferConfig.Cate;
			UsedTimespan = TransferConfig.UsedTimespan;
			DataCenter = TransferConfig.DataCenter;
			TaskIdList = TransferConfig.TaskId;
			Filename = TransferConfig.Filename;
			TaskShow = TransferConfig.TaskShow;
			FileSize = TransferConfig.FileSize;
			Server = TransferConfig.Server;
			TaskName = TransferConfig.TaskName;
			ShowIdList = TransferConfig.ShowIdList;
			TimeoutBlockList = TransferConfig.TimeoutBlockList ?? new List<TransferItemConfig>();
			ComplatedTransferPostion = TransferConfig.ComplatedTransferPostion;
			RecordList = TransferConfig.RecordList ?? new List<TransferRecordModel>();
			if (TransferConfig.Priority != 0)
			{
				Priority = TransferConfig.Priority;
			}
			TransferedBlockIndex = TransferConfig.CompleteBlockList ?? new List<int>();
			if (TransferConfig.Version > 0)
			{
				NextTransferIndex = TransferConfig.NextTransferIndex;
				NextTransferPosition = TransferConfig.NextTransferPosition;
			}
		}

		private void TransferToConfigPrivate()
		{
			if (notsavedconfig)
			{
				return;
			}
			lock (this)
			{
				if (TransferConfig == null)
				{
					TransferConfig = new TransferConfig
					{
						CreateTime = DateTime.Now.ToString("MM-dd HH:mm:ss.fff")
					};
				}
				TransfreToConfig();
			}
		}

		/// <summary>
		/// Writes a full snapshot, including one item config per live worker with its offset, and
		/// sets Version 2, so a reload restores the cursors.
		/// </summary>
		protected virtual void TransfreToConfig()
		{
			TransferConfig.Cate = Cate;
			TransferConfig.TaskShow = TaskShow;
			TransferConfig.UsedTimespan = UsedTimespan;
			TransferConfig.DataCenter = DataCenter;
			TransferConfig.Items = new List<TransferItemConfig>();
			foreach (ITransferItem transferTItem in TransferTItems)
			{
				TransferConfig.Items.Add(new TransferItemConfig
				{
					BlockSize = transferTItem.BlockSize,
					Index = transferTItem.BlockIndex,
					Postion = transferTItem.StartPosition,
					OffsetPosition = transferTItem.OffsetPosition
				});
			}
			TransferConfig.TimeoutBlockList = TimeoutBlockList;
			TransferConfig.Server = Server;
			TransferConfig.Priority = Priority;
			TransferConfig.Filename = Filename;
			TransferConfig.TaskName = TaskName;
			TransferConfig.FileSize = FileSize;
			TransferConfig.TaskId = TaskIdList;
			TransferConfig.ShowIdList = ShowIdList;
			TransferConfig.RecordList = RecordList;
			TransferConfig.CompleteBlockList = TransferedBlockIndex ?? new List<int>();
			TransferConfig.OtherParamters = new Dictionary<string, string>();
			TransferConfig.Version = 2;
			TransferConfig.NextTransferPosition = NextTransferPosition;
			TransferConfig.NextTransferIndex = NextTransferIndex;
			TransferConfig.ComplatedTransferPostion = ComplatedTransferPostion;
		}

		/// <summary>
		/// Counts other Transfering or Startuping items of the same direction; this item is still
		/// Waiting here, so it is not counted. For example, with TransferItemMax 1 and one upload
		/// running, a new upload stays Waiting.
		/// </summary>
		private bool CanNewTransferItem()
		{
			bool result = true;
			bool current = this.Cate == TransferType.Upload || this.Cate == TransferType.UploadQuic;
			lock (TransferItemList)
			{
				if (_transferItemList.Where(m => (m.Status == TransferStatus.Transfering || m.Status == TransferStatus.Startuping) && (current ? (m.Cate == TransferType.Upload || m.Cate == TransferType.UploadQuic) : (m.Cate == TransferType.Download || m.Cate == TransferType.DownloadZip))).Count() >= TransferItemMax)
				{
					result = false;
				}
			}
			if (!result)
			{
				IRecorderNoCallerEx.LogFastV(Logger.Info, "transfer item join order list", Cate, String.Join(",", this.TaskIdList), Filename, "count:" + TransferItemList.Count);
				if (Basic.LocalStorage.LogPlus)
				{
					List<object> list = new List<object>();
					lock (TransferItemList)
					{
						foreach (TransferItemBase transferItem in _transferItemList)
						{
							list.Add(new
							{
								Ids = String.Join(",", transferItem.TaskIdList),
								Cate = transferItem.Cate,
								Status = transferItem.Status,
								Filename = transferItem.Filename
							});
						}
					}
					IRecorderNoCallerEx.LogFastV(Logger.Info, "transfer item join order list current:" + JsonConvert.SerializeObject(list));
				}
			}
			return result;
		}

		/// <summary>
		/// Gives the transfer a random config file name once, then sets Waiting, which saves the
		/// config, and raises Static_NewTransferTask. It moves to Startuping only if capacity
		/// allows.
		/// </summary>
		protected bool NewTaskCreated()
		{
			if (string.IsNullOrEmpty(TransferConfigFilename))
			{
				TransferConfigFilename = Guid.NewGuid().ToString("N") + ".json";
			}
			Status = TransferStatus.Waiting;
			Static_NewTransferTask?.Invoke(this, EventArgs.Empty);
			if (!CanNewTransferItem())
			{
				return false;
			}
			Status = TransferStatus.Startuping;
			return true;
		}

		/// <summary>
		/// Runs on the thread that set Status until the first await. It raises events and saves or
		/// deletes the config; for final states and Paused it also advances the queue. After that
		/// it logs completed transfers and may prompt for shutdown.
		/// </summary>
		protected async void StatusChange()
		{
			IsStatusChanging = false;
			if (!IsAllPausing)
			{
				this.StatusChanged?.Invoke(this, EventArgs.Empty);
				Static_StatusChanged?.Invoke(this, EventArgs.Empty);
				SyncStatusToTransferItem();
			}
			SaveTransferConfig();
			if (IsAllPausing)
			{
				return;
			}
			if (Status == TransferStatus.Startuping)
			{
				IRecorderHasCallerEx.LogFast(Logger.Info, "transfer status begin: ", new LoggerArgs(CIndexShow(), String.Join(",", TaskIdList), Status));
			}
			int remainingCount = -1;
			// Paused stays in the shared list but still frees its slot, so a waiting transfer of
			// the same direction is started.
			if (Status == TransferStatus.Completed || Status == TransferStatus.Errored || Status == TransferStatus.Paused || Status == TransferStatus.Stopped)
			{
				IRecorderNoCallerEx.LogFormatV(Logger.Info, "--transfer status end------ \nCate: {4}\ntaskids:{0}\nStatus: {1}\nUsedTimespan:{2}\nindex:{3}\norderlistcount:{5}\nfilesize:{6}", String.Join(",", TaskIdList), Status, UsedTimespan / 1000, CIndexShow(), Cate, TransferItemList.Count - 1, FileSize.ToShowSizeText());
				OnTransferCompleted();
				lock (TransferItemList)
				{
					if (Status != TransferStatus.Paused)
					{
						_transferItemList.Remove(this);
						List<object> list = new List<object>
						{
							String.Join(",", TaskIdList)
						};
						if (this is DownloadFrame downloadFrame)
						{
							list.Add(downloadFrame.FrameId);
						}
						list.Add(_transferItemList.Where(m => m.Cate == Cate).Count());
						IRecorderNoCallerEx.LogFastV(Logger.Info, "transfer item list:", list.ToArray());
					}
					bool isupload = ((Cate == TransferType.Upload || Cate == TransferType.UploadQuic) ? true : false);
					IEnumerable<TransferItemBase> source = from m in _transferItemList
						where m.Status == TransferStatus.Waiting && (isupload ? (m.Cate == TransferType.Upload || m.Cate == TransferType.UploadQuic) : (m.Cate == TransferType.Download || m.Cate == TransferType.DownloadZip))
						select m;
					if (DoHandleAll)
					{
						source = from m in source
							where !m.TaskIdList.Contains(this.TaskIdList.FirstOrDefault())
							select m;
					}
					if (Basic.LocalStorage.LogPlus)
					{
						IRecorderNoCallerEx.LogFastV(Logger.Info, "next  current:", Cate, String.Join(",", TaskIdList), "list", JsonConvert.SerializeObject(from m in _transferItemList
							select new
							{
								TaskIdList = m.TaskIdList,
								Cate = m.Cate.ToString(),
								Status = m.Status.ToString()
							}), "querylist", JsonConvert.SerializeObject(source), DoHandleAll);
					}
					DoHandleAll = false;
					// The first waiting item in TransferBaseComparer order is started; its Start
					// runs the capacity check again.
					TransferItemBase transferItemBase = source.OrderBy(m => m, new TransferBaseComparer()).FirstOrDefault();
					transferItemBase?.Start();
					// remainingCount stays -1 when shutdown does not apply. Only 0 remaining items of the
					// chosen kind shows the prompt.
					switch (AutoShutdownSetting)
					{
					case AutoShutdownCate.Upload:
						if (Cate == TransferType.Upload || Cate == TransferType.UploadQuic)
						{
							remainingCount = _transferItemList.Where(m => m.Cate == TransferType.Upload || m.Cate == TransferType.UploadQuic).Count();
						}
						break;
					case AutoShutdownCate.Download:
						if (Cate == TransferType.Download)
						{
							remainingCount = _transferItemList.Where(m => m.Cate == TransferType.Download).Count();
						}
						break;
					case AutoShutdownCate.All:
						remainingCount = _transferItemList.Count;
						break;
					}
				}
			}
			if (Status == TransferStatus.Completed)
			{
				StringBuilder stringBuilder = new StringBuilder();
				foreach (TransferRecordModel record in RecordList)
				{
					stringBuilder.Append(record.ToString());
				}
				string arg = "";
				DownloadFrame downloadFrame2 = this as DownloadFrame;
				// For a finished frame download, the task is cleared from the downloading state
				// only when no single-task download of the same task remains. This item was
				// already removed from the list above, so it is not counted.
				if (downloadFrame2 != null && downloadFrame2.FrameId != 0)
				{
					arg = "fid:" + downloadFrame2.FrameId;
					long taskid = TaskIdList[0];
					bool otherDownloadLeft = false;
					lock (TransferItemList)
					{
						otherDownloadLeft = TransferItemList.Where(m => m.TaskIdList.Count == 1 && m.TaskIdList[0] == taskid && m.Cate == TransferType.Download).Count() > 0;
					}
					if (!otherDownloadLeft)
					{
						TransferProcessService.RemoveTaskDownloading(taskid);
					}
				}
				// The first entry is a 22-character id: a 16-byte GUID encodes to 24 base64
				// characters, and the two padding characters are cut off.
				TransferProcessService.Transfer.LogModelList(new List<LogBodyModel>
				{
					new LogBodyModel(isBodySift: true, Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Substring(0, 22)),
					new LogBodyModel(isBodySift: true, "tid:" + String.Join(",", TaskIdList) + arg),
					new LogBodyModel(isBodySift: true, "cate:" + Cate.ToString()),
					new LogBodyModel(isBodySift: true, "file:" + Filename + "," + FileSize),
					new LogBodyModel(isBodySift: true, "ts:" + stringBuilder.ToString())
				});
			}
			if (remainingCount == 0)
			{
				await MsgBoxEx.ShowMsgWait(this, TimeSpan.FromSeconds(10.0), "传输任务完成，正在自动关机", "提示", new List<MsgHandler>
				{
					new MsgHandler("关机", delegate
					{
						MsgBoxEx.ShowMsg(this, "样子货一下");
					}),
					new MsgHandler("取消关机")
				}, new GARLEZO.Basic.Shared.Models.Commons.CanReference<bool>());
			}
		}

		/// <summary>
		/// Marks only the first TransferItem whose numeric TaskId is among this transfer's ids.
		/// Parse failures are caught and logged.
		/// </summary>
		private void SyncStatusToTransferItem()
		{
			try
			{
				lock (TransferItem.TransferItemList)
				{
					foreach (TransferItem transferItem in TransferItem.TransferItemList)
					{
						if (transferItem.TaskId != null && this.TaskIdList != null && this.TaskIdList.Contains(long.Parse(transferItem.TaskId)))
						{
							transferItem.IsCompleting = this.Status == TransferStatus.Completing;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				IRecorderHasCallerEx.LogFast(Logger.Error, "SyncStatusToTransferItem error:", new LoggerArgs(ex.ToString()));
			}
		}

		/// <summary>
		/// Starts items in comparer order; each Start passes the capacity check, so items over the
		/// limit stay Waiting.
		/// </summary>
		public static void AllStart()
		{
			IRecorderNoCallerEx.LogFastV(Logger.Info, "transfer item base allstart:", _transferItemList.Count);
			if (_transferItemList != null)
			{
				foreach (TransferItemBase item in _transferItemList.OrderBy(m => m, new TransferBaseComparer()))
				{
					item.Start();
				}
			}
		}

		public static void LoginCompleted()
		{
			IsAllPausing = false;
			IsUploadBuildHash = false;
			IsDownloadBuildHash = false;
		}

		/// <summary>
		/// Sets IsAllPausing first, so the pauses neither raise events nor start queued items. It
		/// then pauses running items, clears the list and waits one second. Workers that report
		/// afterwards find their transfer gone, and TransferItemToNext returns early.
		/// </summary>
		public static void LogoutToPaused()
		{
			IsAllPausing = true;
			if (_transferItemList != null)
			{
				lock (TransferItemList)
				{
					IRecorderNoCallerEx.LogFastV(Logger.Info, "logout to paused:", _transferItemList.Count);
					foreach (TransferItemBase transferItem in _transferItemList)
					{
						if (transferItem != null && transferItem.Status == TransferStatus.Transfering)
						{
							transferItem.Pause();
						}
					}
					_transferItemList.Clear();
				}
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// An upload only acts once its last task id is removed; a download acts on any match.
		/// Items flagged MustDelete are paused if running, so their config is deleted on save.
		/// Others are stopped after the loop, since stopping removes them from the list being
		/// walked.
		/// </summary>
		public static void RemoveTransferTaskFromId(long id)
		{
			lock (TransferItemList)
			{
				List<TransferItemBase> list = new List<TransferItemBase>();
				foreach (TransferItemBase transferItem in TransferItemList)
				{
					if (transferItem.Cate == TransferType.Upload || transferItem.Cate == TransferType.UploadQuic)
					{
						if (transferItem.TaskIdList.Contains(id))
						{
							transferItem.TaskIdList.Remove(id);
							if (transferItem.TaskIdList.Count != 0)
							{
								continue;
							}
							transferItem.MustDelete = true;
							if (transferItem.Status == TransferStatus.Transfering)
							{
								transferItem.Pause();
							}
							else
							{
								list.Add(transferItem);
							}
						}
					}
					else if (transferItem.Cate == TransferType.Download && transferItem.TaskIdList.Contains(id))
					{
						transferItem.MustDelete = true;
						if (transferItem.Status == TransferStatus.Transfering)
						{
							transferItem.Pause();
						}
						else
						{
							list.Add(transferItem);
						}
					}
				}
				foreach (TransferItemBase item in list)
				{
					item.Stop();
				}
			}
		}

		internal static void RemoveThis(TransferItemBase t)
		{
			lock (TransferItemList)
			{
				_transferItemList.Remove(t);
			}
		}

		/// <summary>
		/// Drops only Waiting downloads of the task from the list, without changing their status or
		/// deleting their config.
		/// </summary>
		internal static void RemoveTransferTaskFromIdDownload(long taskid)
		{
			lock (TransferItemList)
			{
				List<TransferItemBase> rlist = new List<TransferItemBase>();
				foreach (TransferItemBase transferItem in _transferItemList)
				{
					if (transferItem.Cate == TransferType.Download && transferItem.taskidlist.Contains(taskid) && transferItem.Status == TransferStatus.Waiting)
					{
						rlist.Add(transferItem);
					}
				}
				_transferItemList.RemoveAll(m => rlist.Contains(m));
			}
		}

		public static bool TaskIdIsDownloadingOrWait(long id)
		{
			lock (TransferItemList)
			{
				if (_transferItemList.Where(m => m.Cate == TransferType.Download && m.TaskIdList.Contains(id)).Any())
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Compares the local block hashes with the server's JSON map and queues again every block
		/// whose hash differs or is missing on the server. No bad block completes the transfer.
		/// Otherwise it retries while there was no earlier round, while the local hashes changed
		/// since then, or while fewer than two rounds have run. With unchanged hashes after two
		/// rounds, the mismatch is accepted as done.
		/// </summary>
		protected void CheckValidKxhashJson(string taskShowId, string rawData, ref Dictionary<string, HashObj> HashMap, ref Dictionary<string, string> lastHashMap, ref int HashSameCount)
		{
			if (Basic.LocalStorage.LogPlus)
			{
				IRecorderNoCallerEx.LogFastV(Logger.Info, "check hash:", taskShowId, Filename, rawData, JsonConvert.SerializeObject(HashMap));
			}
			Dictionary<string, string> serverHashMap = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawData);
			List<TransferItemConfig> list = new List<TransferItemConfig>();
			foreach (KeyValuePair<string, HashObj> hashMap in HashMap)
			{
				if (serverHashMap.TryGetValue(hashMap.Key, out var value))
				{
					if (hashMap.Value.Value != value)
					{
						list.Add(new TransferItemConfig
						{
							BlockSize = hashMap.Value.BlockSize,
							Postion = hashMap.Value.Position,
							Index = hashMap.Value.BlockIndex
						});
					}
				}
				else
				{
					list.Add(new TransferItemConfig
					{
						BlockSize = hashMap.Value.BlockSize,
						Postion = hashMap.Value.Position,
						Index = hashMap.Value.BlockIndex
					});
				}
			}
			while (true)
			{
				if (list.Count == 0)
				{
					IsReTransferring = false;
					HashMap = null;
					DoThisCompleted();
					return;
				}
				if (lastHashMap == null)
				{
					break;
				}
				bool hashChanged = false;
				foreach (KeyValuePair<string, string> lastHash in lastHashMap)
				{
					if (HashMap.TryGetValue(lastHash.Key, out var lastHashObj) && lastHash.Value != lastHashObj.Value)
					{
						hashChanged = true;
						break;
					}
				}
				if (hashChanged)
				{
					HashSameCount = 0;
					break;
				}
				if (HashSameCount < 2)
				{
					break;
				}
				IRecorderNoCallerEx.LogFastV(Logger.Info, "crc hash error but file same", Filename, String.Join(",", TaskIdList));
				list.Clear();
			}
			// For example, two failed 4 MB blocks remove 8 MB from completed bytes, drop both
			// indexes from the finished list and queue both ranges.
			long offset = list.Sum(m => m.BlockSize);
			List<int> resetRBList = list.Select(m => m.Index).ToList();
			lock (this)
			{
				TransferedBlockIndex.RemoveAll(resetRBList.Contains);
				TimeoutBlockList.AddRange(list);
				ComplatedTransferPostion -= offset;
			}
			// HashSameCount counts re-transfer rounds, and lastHashMap snapshots this round's
			// local hashes for the next comparison.
			HashSameCount++;
			lastHashMap = HashMap.ToDictionary(m => m.Key, s => s.Value.Value);
			IsReTransferring = true;
			Status = TransferStatus.ReTransferring;
			// ReTransferring is not one of the statuses that stop StartOrContinue, so the queued
			// ranges restart under Transfering.
			StartOrContinue();
		}
	}
}
