using GARLEZO;
using GARLEZO.Basic;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GARLEZO.Renders;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.RemoteCall;
using SolreRa;
using Newtonsoft.Json;
using GARLEZO.Renders.WebItems.Accounts;
using GARLEZO.Basic.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Models.ShowMsg;

namespace GARLEZO.Renders.WebItems.Tasks
{
    class TransferBaseComparer : IComparer<TransferItemBase>
    {
        /// <summary>
        /// 己方任务优先
        /// </summary>
        private static int SCompare(TransferItemBase x, TransferItemBase y, TransferType cate)
        {
            // When both items share a category, or neither is in the preferred category, fall back
            // to main image first and then Priority; otherwise the item in the preferred category
            // sorts first.
            if (x.Cate == y.Cate || ((x.Cate & cate) == 0 && (y.Cate & cate) == 0))
            {
                // Among downloads, a main image always goes ahead of a non-main one, whatever
                // their Priority.
                if (x is DownloadFrame dx && y is DownloadFrame dy)
                {
                    if (dx.IsMainImage != dy.IsMainImage)
                    {
                        if (dx.IsMainImage)
                            return -1;
                        else
                            return 1;
                    }
                }
                return x.Priority.CompareTo(y.Priority);
            }
            else
            {
                // cate may combine flags (Upload | UploadQuic), so HasFlag matches either upload
                // kind; the branch is only reached when exactly one of x and y is in cate.
                if (cate.HasFlag(x.Cate))
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        public int Compare(TransferItemBase x, TransferItemBase y)
        {
            // The ordering mode is a single static setting, so every comparison in one sort uses
            // the same mode; changing it mid-sort would make the order inconsistent.
            switch (TransferItemBase.TransferOrderCategory)
            {
                case TransferOrderCategory.List:
                    return x.Priority.CompareTo(y.Priority);
                case TransferOrderCategory.UploadFirst:
                    return SCompare(x, y, TransferType.Upload | TransferType.UploadQuic);
                case TransferOrderCategory.DownloadZipFirst:
                    return SCompare(x, y, TransferType.DownloadZip);
                default:
                    //本作只有这3个状态
                    break;
            }

            // Any mode other than the three handled treats all items as equal, leaving their order
            // to the sort.
            return 0;
        }

       
    }

    /// <summary>
    /// One verified block of a download: its hash, index, length and start offset in the file.
    /// Stored in HashMap keyed by range key and saved with the transfer config.
    /// </summary>
    public struct HashObj
    {
        public string Value { get; set; }
        public int BlockIndex { get; set; }
        public long BlockSize { get; set; }
        /// <summary>
        /// _offset
        /// </summary>
        public long Position { get; set; }
    }


    public class DownloadFrame : TransferItemBase
    {
        /// <summary>
        /// Per-task counts of finished downloaded files, keyed by task id; DownloadCate 1 goes
        /// here, any other value goes to the Ai dictionary. Both are guarded by the locker below.
        /// </summary>
        public static Dictionary<long, int> TaskDownloadComplatedFileCount { get; set; } = new Dictionary<long, int>();
        public static Dictionary<long, int> AiTaskDownloadComplatedFileCount { get; set; } = new Dictionary<long, int>();
        public static int OneTransferMaxItemCount { get; set; } = 3;
       
        private static object taskdownloadcomplatedfilecountlocker = new object();
        public static EventHandler TaskDownloadComplated;
        public static string[] pathtoolongtips = new string[] { "任务输出路径或任务渲染结果文件名过长，导致任务下载失败！\n请联系客服", "任务下载目录或任务渲染结果文件名过长，导致任务下载失败！\n请联系客服" };
        private static HashSet<string> HashExtEnabled = new HashSet<string>() { ".cxr" };
        /// <summary>
        /// Files larger than this many bytes (1 GiB) always get block hash checking, whatever their
        /// extension.
        /// </summary>
        private static long HashFileSize = 1073741824L;
        public string ServerFilename { get; set; }
        public long UserId { get; set; }
        public long? SubuserId { get; set; }
        public long FrameId { get; set; }
        public string Username { get; set; }

        public bool MustCheckHash { get; set; }
        public bool SetDownload { get; set; }
        /// <summary>
        /// Download engine the client's settings chose (as UploadTask's TransferEngine); the block
        /// download here is the one engine.
        /// </summary>
        public int TransferEngine { get; set; }
        public int DownloadCate { get; set; }
        public bool IsMainImage { get; set; }
        /// <summary>
        /// json配置，是一个dictionary
        /// </summary>
        private Dictionary<string, HashObj> HashMap;
        public string TaskShowId { get; set; }
        private Dictionary<string, string> lastHashMap;
        int HashSameCount;
        private string myUrl = "";
        /// <summary>
        /// Shared by every download, so block size adapts from timings across all downloads, not
        /// per file.
        /// </summary>
        private static List<decimal> UsedTimeSpanList = new List<decimal>(22);
        /// <summary>
        /// Block size in MiB; GetNextBlockSize turns 20 into 20 * 1024 * 1024 = 20971520 bytes.
        /// </summary>
        private static decimal CurrentBlockSize = 20;
        public DownloadFrame() : base()
        {
            MaxThreadCount = OneTransferMaxItemCount;
            Cate = TransferType.Download;
            // HashMap only exists when hashing applies; later code treats a null HashMap as "skip
            // verification".
            if (IsDownloadBuildHash || MustCheckHash)
            {
                HashMap = new Dictionary<string, HashObj>();
            }
        }


        protected override void OnTransferCompleted()
        {
            base.OnTransferCompleted();
            // Transfers under one second are not reported; totaltime is whole seconds, so 2999 ms
            // is sent as 2.
            if (UsedTimespan < 1000)
                return;
            new AddTransferTimeSpanRecordItem()
            {
                SendData = new TransferTimeSpanRecordModel()
                {
                    group = "",
                    taskids = string.Join(",", TaskIdList),
                    size = FileSize,
                    status = Status == TransferStatus.Completed ? 1 : 2,
                    totaltime = (int)(UsedTimespan / 1000),
                    datacenter = DataCenter.Value,
                    isp = Services.Extends.ApiBasicItemChooseIpEx.LastTransferLineCate.ToString(),
                    method = 2
                },
            }.Start();
        }

        protected override List<object> StatusChangeLogOutput(TransferStatus newvalue, TransferStatus oldvalue)
        {
            var args = base.StatusChangeLogOutput(newvalue, oldvalue);
            if (FrameId != 0)
            {
                args.ToList();
                args.Add(FrameId);
            }
            args.Add(Path.GetFileName(Filename));
            return args;
        }
        /// <summary>
        /// 完成
        /// </summary>
        protected override async void DoThisCompleted()
        {
            // With hashing on, completion is deferred: the server hash json is fetched and checked
            // first, and completion resumes from its callbacks, so the file move below does not
            // run on this pass.
            if (IsDownloadBuildHash || MustCheckHash)
            {
                if (HashMap != null)
                {
                    Status = TransferStatus.Verifying;
                    // The waits give the server time to write the hash json; when there are few
                    // blocks (no more than the thread count) it waits longer, 2.5 s in all.
                    await Task.Delay(1000);
                    if (HashMap.Count <= MaxThreadCount)
                    {
                        await Task.Delay(1500);
                    }
                    var item = new GetDownloadHashJsonItem()
                    {
                        DataCenter = this.DataCenter,
                        Url = myUrl + ".kxhash.json"
                    };
                    item.Errored += GetDownloadHashJsonItem_Errored;
                    item.Exception += (s, ev) => DoError("校验文件获取失败", "下载出错", "hashjson");
                    item.Complated += GetDownloadHashJsonItem_Complated;
                    item.Start();
                    return;
                }
            }
            // Replace the target with the finished ".dl" file, tried at most twice. If deleting
            // the old file fails, it is renamed to ".del.err" so the move can still take its name.
            bool moved = false;
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    try
                    {
                        System.IO.File.Delete(Filename);
                    }
                    catch (System.UnauthorizedAccessException uae)
                    {
                        MsgBoxEx.ShowMsg(this, $"删除无权限，安全软件设置安全目录");
                        LocalStorage.AddNotify(new NotifyModel()
                        {
                            AddTime = DateTimeEx.GetServerTime(DateTime.Now),
                            Content = $"下载失败，请检查安全软件设置,删除无权限",
                            Type = 2
                        });
                    }
                    catch (System.Exception ex)
                    {
                        try
                        {
                            System.IO.File.Move(Filename, Filename + ".del.err");
                        }
                        catch (System.UnauthorizedAccessException moveex)
                        {
                            MsgBoxEx.ShowMsg(this, $"改名无权限，安全软件设置安全目录");
                            LocalStorage.AddNotify(new NotifyModel()
                            {
                                AddTime = DateTimeEx.GetServerTime(DateTime.Now),
                                Content = $"下载失败，请检查安全软件设置",
                                Type = 2
                            });
                        }
                        catch (System.Exception moveex)
                        {
                            Logger.Error("move:", moveex.ToString());
                        }
                    }
                    System.IO.File.Move(Filename + ".dl", Filename);
                    moved = true;
                    break;
                }
                catch (System.Exception ex)
                {
                    Logger.Error("m2", ex.ToString());
                    continue;
                }
            }
            
            if (!moved)
            {
                DoError("下载文件移动失败", "下载出错", "movefailed");
                return;
            }
            base.DoThisCompleted();
            // The count goes to whichever task is first in TaskIdList.
            long taskid = TaskIdList.First();
            if (DownloadCate == 1)
            {
                AddTaskComplateCount(taskid, 1);

            }
            else
                AddAiTaskComplateCount(taskid, 1);

            // If this is the only download left in the list for the task, the task is treated as
            // fully downloaded and TaskDownloadComplated is raised.
            int cnt = 1;
            lock(TransferItemList)
                cnt = TransferItemList.Where(m=>m.Cate == TransferType.Download && m.TaskIdList.Contains(taskid)).Count();
            if (cnt == 1)
                TaskDownloadComplated?.Invoke(this, EventArgs.Empty);
        }

        private void GetDownloadHashJsonItem_Errored(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            // Code 2 means no hash json; HashMap is cleared so the second DoThisCompleted call
            // skips verification and finishes normally.
            if (e.ResultData.Code == 2)
            {
                HashMap = null;
                DoThisCompleted();
            }
            else
            {
                DoError("校验文件获取失败", "下载出错", "hashjson");
            }
        }
        private void GetDownloadHashJsonItem_Complated(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            CheckValidKxhashJson(TaskShowId, e.RawData, ref HashMap, ref lastHashMap, ref HashSameCount);
        }

        protected override void OnTransferItemToNext(ITransferItem sender, bool succeeded)
        {
            if (IsDownloadBuildHash || MustCheckHash)
            {
                if (HashMap != null)
                {
                    // Blocks are recorded only when hashing applies; test blocks carry no file
                    // data and are left out.
                    var downloadItem = sender as DownloadFrame2Item;
                    if (!downloadItem.IsTest)
                    {
                        HashMap[downloadItem.RangeKey] = new HashObj()
                        {
                            BlockIndex = downloadItem.BlockIndex,
                            Value = downloadItem.HashValue,
                            BlockSize = downloadItem.BlockSize,
                            Position = downloadItem.StartPosition
                        };
                    }
                }
            }
            // Every block, test or not, feeds the shared timing list that adjusts
            // CurrentBlockSize.
            AddTimeSpanToList(ref UsedTimeSpanList, sender, ref CurrentBlockSize, DataCenter.GetValueOrDefault(),false);
            base.OnTransferItemToNext(sender, succeeded);
        }
        /// <summary>
        /// 检测任务暂否被暂停，如果已暂停则不做任何事
        /// </summary>
        public override void Start()
        {
            // A paused task leaves this item Paused without starting; it is only marked as
            // downloading when it really starts.
            if (!TransferProcessService.TaskInPaused(this.TaskIdList[0]))
            {
                TransferProcessService.AddTaskDownloading(this.TaskIdList[0]);
                base.Start();
            }
            else
            {
                this.Status = TransferStatus.Paused;
            }
        }
        protected override void DoTest()
        {
            long money = System.Windows.Application.Current.GetApp().GetBlance();
            // long.MinValue from GetBlance is a sentinel, not a balance. If the login has changed
            // since this item was created, every item of the old login is cleared; otherwise only
            // a log line is written and the item is left as it is.
            if (money == long.MinValue)
            {
                if (this.LoginIndex != ApiBasic.S_LoginIndex)
                {
                    int clearedCount = TransferItemBase.DoClearItem(LoginIndex);
                    Logger.Info("remove transfers", clearedCount,string.Join(",",TaskIdList));
                }
                else
                    Logger.Info("remove transfers long.MinValue", string.Join(",", TaskIdList));
            }
            else if (money < 0)
            {
                DoError(LanguageS.GetConstText("BalanceLess0CannotDownload"), "下载出错","nomoney");
            }
            else
            {
#region 构造url
                myUrl = "api/v1/quavera/task/download";
                // Each path segment is encoded on its own so the '/' separators stay. UrlEncode
                // writes spaces as '+', which are then turned into %20 for the path.
                foreach (var item in ServerFilename.Split(new char[] { '/' },StringSplitOptions.RemoveEmptyEntries))
                {
                    myUrl += "/" + WebUtility.UrlEncode(item);
                }
                myUrl = myUrl.Replace("+", "%20");

#endregion
                // A stale final file is removed before downloading; delete failures are ignored
                // here.
                if (File.Exists(Filename))
                {
                    try { File.Delete(Filename); }
                    catch (Exception) { }
                }
                var item2 = new CheckDownloadSizeItem()
                {
                    SendData = new SubUserDownloadSizeModel()
                    {
                        SubUserID = this.SubuserId.GetValueOrDefault(),
                        FilePath = this.ServerFilename
                    },
                    DataCenter = this.DataCenter,
                    Server = this.Server
                };
                item2.Complated += CheckDownloadSizeItem_Complated;
                item2.Errored += CheckDownloadSizeItem_Errored;
                item2.Start();
            }
        }
        private void CheckDownloadSizeItem_Errored(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            //这里做个处理出图文件丢失，先重试几次，no file再说
            var item = sender as CheckDownloadSizeItem;
            // A missing file under a "/gamma" path is retried through DoRestartCall, which throws
            // to restart the call up to four times; after that it falls through to the "file
            // missing" error.
            if (e.ResultData.Code == 2 
                && item.SendData.FilePath.IndexOf("/gamma", StringComparison.OrdinalIgnoreCase) != -1)
            {
                DoRestartCall(item);
            }
            DoError("出图文件丢失", "下载出错", "nofile" + string.Join(",", this.TaskIdList));
        }

        private void CheckDownloadSizeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            this.FileSize = e.ResultData.Data.GetValueOrDefault();
            // A reported size of 0 is retried the same way; once retries run out, the size-0 error
            // below ends the item.
            if (FileSize == 0)
            {
                DoRestartCall(sender as CheckDownloadSizeItem);
            }
            try
            {
                string drive = Path.GetPathRoot(Filename).ToLower();
                // The free space check only runs for drive-letter roots; UNC and other roots skip
                // it.
                if (drive[0] >= 'a' && drive[0] <= 'z')
                {
                    DriveInfo dri = new DriveInfo(drive);
                    // At least three times the file size must be free, or the download stops with
                    // a disk-space error.
                    if (dri.AvailableFreeSpace <= FileSize * 3)
                    {
                        DoError("下载目录空间不足", "下载出错", "diskfreespace");
                        return;
                    }
                }
                if (HashFileSize < FileSize)
                {
                    MustCheckHash = true;
                }
                else
                {
                    string ext = Path.GetExtension(ServerFilename).ToLower();
                    if (DownloadFrame.HashExtEnabled.Contains(ext))
                        MustCheckHash = true;
                }
                // A hash check decided only now needs the map the constructor makes for the others.
                if (MustCheckHash && HashMap == null)
                {
                    HashMap = new Dictionary<string, HashObj>();
                }
                if (FileSize == 0)
                {
                    DoError("文件无大小", "下载出错","filesize0");
                    return;
                }
                try
                {
                    // Writing one byte at FileSize - 1 allocates the ".dl" file at full length, so
                    // blocks can be written at their offsets in any order. Failures here are
                    // ignored.
                    using (FileStream fs = File.OpenWrite(Filename + ".dl"))
                    {
                        fs.Position = FileSize - 1;
                        fs.WriteByte(0);
                    }
                }
                catch (Exception)
                {
                }
                StartOrContinue();
            }
            catch (PathTooLongException ex)
            {
                DoError(pathtoolongtips[System.Windows.Application.Current.GetApp().GetClientType()], "警告-下载失败","pathtolong");
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 有时候会0才修复了，做个重试
        /// </summary>
        private void DoRestartCall(CheckDownloadSizeItem download)
        {
            // Allows at most four retries per size request, each after a 300 ms pause on the
            // calling thread; after that it returns and the caller continues.
            if (download.ZeroCount < 4)
            {
                download.ZeroCount++;
                System.Threading.Thread.Sleep(300);
                throw new RestartCallException();
            }

        }
        protected override void ConfigToTransfer()
        {
            base.ConfigToTransfer();
            // serverfilename, userid and username must be present in the config, or the indexer
            // throws; frameid may be missing or invalid and then stays 0.
            this.ServerFilename = TransferConfig.OtherParamters["serverfilename"];
            string subuserIdText = this.TransferConfig.OtherParamters["subuserid"];
            if (subuserIdText != null)
                this.SubuserId = long.Parse(subuserIdText);
            this.UserId = long.Parse(TransferConfig.OtherParamters["userid"]);
            try
            {
                this.FrameId = long.Parse(TransferConfig.OtherParamters["frameid"]);
            }
            catch (Exception ex)
            { }
            this.Username = TransferConfig.OtherParamters["username"];
            string hashText;
            if (this.TransferConfig.OtherParamters.TryGetValue("hash", out hashText))
            {
                // A saved hash map brings back the blocks already verified when a transfer is
                // restored.
                this.HashMap = JsonConvert.DeserializeObject<Dictionary<string, HashObj>>(hashText);
            }
            string dcateText;
            if(this.TransferConfig.OtherParamters.TryGetValue("dcate", out dcateText))
            {
                // A missing dcate means 1, so those files count toward
                // TaskDownloadComplatedFileCount.
                DownloadCate = int.Parse(dcateText);
            }
            else
            {
                DownloadCate = 1;
            }

            string mainImageText;
            if (this.TransferConfig.OtherParamters.TryGetValue("mainimage", out mainImageText))
            {
                if(string.Equals(mainImageText, "true", StringComparison.OrdinalIgnoreCase))
                    IsMainImage = true;
            }
        }
        protected override void TransfreToConfig()
        {
            base.TransfreToConfig();
            this.TransferConfig.OtherParamters["frameid"] = this.FrameId.ToString();
            TransferConfig.OtherParamters["serverfilename"] = ServerFilename;
            this.TransferConfig.OtherParamters["subuserid"] = this.SubuserId?.ToString();
            TransferConfig.OtherParamters["userid"] = this.UserId.ToString();
            TransferConfig.OtherParamters["username"] = this.Username;
            // A null HashMap is saved as the JSON literal null.
            TransferConfig.OtherParamters["hash"] = JsonConvert.SerializeObject(this.HashMap);
            TransferConfig.OtherParamters["dcate"] = this.DownloadCate.ToString();
            this.TransferConfig.OtherParamters["mainimage"] = this.IsMainImage.ToString();
        }

        public static void RemoveTaskComplatedCount(long id)
        {
            lock (taskdownloadcomplatedfilecountlocker)
            {
                TaskDownloadComplatedFileCount.Remove(id);
            }
        }
        public static void RemoveAiTaskComplatedCount(long id)
        {
            lock (taskdownloadcomplatedfilecountlocker)
            {
                AiTaskDownloadComplatedFileCount.Remove(id);
            }
        }

        public static void AddTaskComplateCount(long id, int addcount = 1)
        {
            lock (taskdownloadcomplatedfilecountlocker)
            {
                int cnt = 0;
                // A task with no entry starts at 0 before addcount is added.
                TaskDownloadComplatedFileCount.TryGetValue(id, out cnt);
                cnt += addcount;
                TaskDownloadComplatedFileCount[id] = cnt;
            }
        }
        public static void AddAiTaskComplateCount(long id, int addcount = 1)
        {
            lock (taskdownloadcomplatedfilecountlocker)
            {
                int cnt = 0;
                AiTaskDownloadComplatedFileCount.TryGetValue(id, out cnt);
                cnt += addcount;
                AiTaskDownloadComplatedFileCount[id] = cnt;
            }
        }
        protected override ITransferItem BuildCurrentTransferItem()
        {
            var item2 = new DownloadFrame2Item()
            {
                CheckDownloadHash = IsDownloadBuildHash || this.MustCheckHash
            };
            if (SubuserId.HasValue)
                item2.SubUserId = SubuserId.Value.ToString();
            // Blocks are requested with a crc32 hash only when verification applies.
            if (item2.CheckDownloadHash)
                item2.QueryParamters["hasher"] = "crc32";
            item2.Url = myUrl;
            return item2;
        }

        protected override long GetNextBlockSize()
        {
           return (long)(CurrentBlockSize * 1024 * 1024);
        }
    }



    // An older copy of UploadTask (UploadTask.cs holds the one that is built); left out of the build.
#if OLD_UPLOADTASK_COPY
    public class UploadTask : TransferItemBase
    {
        private const string TaskGroupText = "TaskGroup";
        public string TaskGroup { get; set; }
        public string UserLineTag { get; set; }
        public static int OneTransferMaxItemCount { get; set; } = 3;
        private static List<decimal> UsedTimeSpanList = new List<decimal>(22);
        /// <summary>
        /// Upload blocks start at 2.5 MiB, which is 2621440 bytes.
        /// </summary>
        private static decimal CurrentBlockSize = (decimal)2.5;

        public UploadTask() : base()
        {
            MaxThreadCount = OneTransferMaxItemCount;
            Cate = TransferType.Upload;
        }


        protected override void OnTransferItemToNext(ITransferItem sender, bool succeeded)
        {
            AddTimeSpanToList(ref UsedTimeSpanList, sender, ref CurrentBlockSize, DataCenter.GetValueOrDefault(),true);
            // The server can set a delay between upload blocks; it blocks the calling thread.
            int inter = GetUploadAwaitItem.GetBlockInterval();
            if (inter > 0)
                System.Threading.Thread.Sleep(inter);
            base.OnTransferItemToNext(sender, succeeded);
        }
        protected override long GetNextBlockSize()
        {
            return (long)(CurrentBlockSize * 1024 * 1024);
        }
        protected override async void DoTest()
        {
            // The upload stops quietly when the local file no longer exists.
            if (!System.IO.File.Exists(Filename))
            {
                Stop();
                return;
            }
            // On retries the server is asked first whether the tasks still await upload.
            if (!FirstInThis)
            {
                //先探测
                try
                {
                    var item = new TouchTaskStateItem()
                    {
                        SendData = this.TaskIdList,
                    };
                    item.Errored += (ss, ee) => {
                        
                    };
                    var result = await item.StartAsync();
                    if (result.Code == 0)
                    {
                        if (result.Data != null && result.Data.Count > 0)
                        {
                            int cnt = 0;
                            foreach (var dd in result.Data)
                            {
                                // Status 0 and 6 count as still waiting. The upload stops only
                                // when every task is past that; any failed probe lets the upload
                                // go on.
                                if (dd.Status != 6 && dd.Status != 0)
                                    cnt++;
                            }
                            if (cnt == result.Data.Count)
                            {
                                this.Recorder.Info("task no uploading", string.Join(",", TaskIdList),JsonConvert.SerializeObject(result.Data));
                                Stop();
                                return;
                            }
                        }
                        else
                        {
                            this.Recorder.Info("task has not in server", string.Join(",", this.TaskIdList));
                            Stop();
                            return;
                        }
                    }
                    else if (result.Code == 8)
                    {
                        this.Recorder.Info("task has not in server", string.Join(",", this.TaskIdList));
                        Stop();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    //未知错误先不管
                }
                await Task.Delay(1000);
            }
            else
            {
                await Task.Delay(2000);
            }
            // A 128-byte test block at offset 0 runs first; the real blocks begin when it
            // completes.
            var taskitem = new UploadTask2Item();
            taskitem.TransferItemBase = this;
            taskitem.TransferUID = TransferUID;
            taskitem.BlockIndex = 0;
            taskitem.DataCenter = this.DataCenter;
            taskitem.Server = this.Server;
            taskitem.OffsetPosition = 0;
            taskitem.UserLineTag = this.UserLineTag;
            taskitem.IsTest = true;
            taskitem.BlockSize = 128;
            taskitem.TransferCancel += TransferItem_TransferCancel;
            taskitem.Complated += UploadTaskItem_Complated;
            taskitem.Start();
            lock (this)
                TransferTItems.Add(taskitem);
        }

        private void UploadTaskItem_Complated(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            this.Recorder.Info("upload test completed", this.CIndexShow(), "Upload", string.Join(",", TaskIdList));
            lock (this)
                TransferTItems.Remove(sender as ITransferItem);
            
            StartOrContinue();
        }

        protected override ITransferItem BuildCurrentTransferItem()
        {
            return new UploadTask2Item()
            {
                UserLineTag = UserLineTag
            };
        }


        protected override  void DoThisCompleted()
        {
            // The upload is reported Completed only after the server confirms the finish; then the
            // local file is deleted.
            Status = TransferStatus.Completing;
           
            UploadFileFinishedItem uploadFileFinishedItem = new UploadFileFinishedItem()
            {
                Ids = TaskIdList,
                DataCenter = DataCenter,
                Server = Server,
                UploadTimespan = UsedTimespan.ToString()
            };
            uploadFileFinishedItem.Complated += UploadFileFinishedItem_Complated;
            uploadFileFinishedItem.Errored += (s, ev) => DoError("上传完成通知失败", "上传出错", "uploadfinish");
            uploadFileFinishedItem.Start();
        }

        private void UploadFileFinishedItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {

            try { 
                File.Delete(Filename);
            }
            catch(System.Exception ex)
            {
                Recorder.Error("upload task delete ex:", ex.ToString());
            }
            Status = TransferStatus.Completed;
        }

        protected override void ConfigToTransfer()
        {
            base.ConfigToTransfer();
            TaskGroup = this.TransferConfig.OtherParamters[TaskGroupText];
            string tag;
            if (this.TransferConfig.OtherParamters.TryGetValue("UserLineTag", out tag))
            {
                UserLineTag = tag;
            }
            else
                UserLineTag = "A";
            Recorder.Info("ConfigToTransfer: otherparamters ",
                       JsonConvert.SerializeObject(this.TransferConfig.OtherParamters));
        }

        protected override void TransfreToConfig()
        {
            base.TransfreToConfig();
            this.TransferConfig.OtherParamters[TaskGroupText] = this.TaskGroup;
            this.TransferConfig.OtherParamters["UserLineTag"] = this.UserLineTag;
            Recorder.Info("TransfreToConfig: otherparamters ",
                       JsonConvert.SerializeObject(this.TransferConfig.OtherParamters));
        }

        protected override void OnTransferCompleted()
        {
            base.OnTransferCompleted();
            if (UsedTimespan < 1000)
                return;
            new AddTransferTimeSpanRecordItem()
            {
                SendData = new TransferTimeSpanRecordModel()
                {
                    group = TaskGroup,
                    taskids = string.Join(",",TaskIdList),
                    size = FileSize,
                    status = Status == TransferStatus.Completed ? 1 : 2,
                    totaltime = (int)(UsedTimespan / 1000),
                    datacenter = DataCenter.Value,
                    isp = Services.Extends.ApiBasicItemChooseIpEx.LastTransferLineCate.ToString()
                },
            }.Start();
        }
    }
#endif
}
