/*
 * Uploads one block of a local file to the server as a raw POST body, as one item of an
 * UploadTask. Start optionally computes a CRC32 of the block and sets the position, block index,
 * task ids and filename parameters; RewriteRequest then streams the block from StartPosition +
 * OffsetPosition in chunks sized by speed, advancing OffsetPosition as it goes. TransferCompleted
 * fires only when the server's returned count equals BlockSize. Byte mismatches, code 53 replies
 * and broken write connections restart the call, and code 74 replies wait through back-off steps
 * loaded once into a table shared by all items. Outcomes reach the owning task through the
 * TransferCompleted, TransferErrored and TransferTimeout events.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic;
using GARLEZO.Basic.Extends;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class UploadTask2Item : TransferItem2<long?>, ITransferItem, ICanServerItem
    {
        public string UserLineTag { get; set; }
        /// <summary>
        /// The owning task; the cast expects the base transfer of this item to be an UploadTask.
        /// </summary>
        private UploadTask Current
        {
            get
            {
                return (UploadTask)this.TransferItemBase;
            }
        }


        /// <summary>
        /// TransferCompleted is raised only on a confirmed full block, TransferErrored on final
        /// failures, and TransferTimeout on web timeouts and long cancelled requests.
        /// </summary>
        public event EventHandler TransferCompleted;
        public event EventHandler TransferErrored;
        public event EventHandler TransferTimeout;

        public UploadTask2Item()
        {
            ProcessChangedBlank = TimeSpan.FromMilliseconds(100);//两次进度事件不得少于100毫秒
            TimeoutAutoRestartCount = 3;
            Url = "api/v1/quavera/task/upload";
            Method = "POST";
            Complated += UploadTask2Item_Complated;
            Errored += UploadTask2Item_Errored;
            Restart += UploadTask2Item_Restart;
            Exception += UploadTask2Item_Exception;
            // When the base gives up on the call, the transfer is cancelled.
            GiveUpCaller += UploadTask2Item_GiveUpCaller;
            this.UsedTimeoutZoom = false;//根据速度自己控制超时;
            RequestTimeout = TimeoutMaxMS;/*此项无效，需要重写http*/
            IsUpload = true;/*不要使用接口 改为4个字节很危险*/
        }

        private void UploadTask2Item_GiveUpCaller(object sender, EventArgs e)
        {
            RTransferCancel();
        }

        /// <summary>
        /// Counts restarts caused by broken write connections for this item only.
        /// </summary>
        int ioExCount = 0;
        /// <summary>
        /// Picks the back-off step for the next code 74 reply on this item. It advances after each
        /// finished wait, so the four default steps allow four waits before the item fails.
        /// </summary>
        int _74index = 0;
        /// <summary>
        /// The same connection-write message in two system languages; an IOException containing
        /// either one counts as a broken write connection.
        /// </summary>
        const string CnStop = "无法将数据写入传输连接";
        const string EnStop = "Unable to write data to the transport connection";

        private void UploadTask2Item_Exception(object sender, ApiExceptionArgs e)
        {
            // Once the owner is stopped or errored, StopCallException ends the call instead of
            // handling the exception.
            if (this.TransferItemBase.Status == TransferStatus.Stopped
                || this.TransferItemBase.Status == TransferStatus.Errored)
            {
                throw new StopCallException();
            }
            if (e.Exception is WebException w)
            {
                // A Timeout status is always reported. RequestCanceled counts as a timeout only
                // after more than 133,000 ms of HTTP time, so a cancel at 140 s is reported and
                // one at 20 s is not.
                if (w.Status == WebExceptionStatus.Timeout)
                {
                    TransferTimeout?.Invoke(this, EventArgs.Empty);
                }
                else if (w.Status == WebExceptionStatus.RequestCanceled)
                {
                    if (HttpUsingTime.TotalMilliseconds > 133000)/*137*/
                    {
                        TransferTimeout?.Invoke(this, EventArgs.Empty);
                    }
                }
                //刷新后 可以直接继续上传;
            }
            if (e.Exception is System.IO.IOException ioe)
            {
                // The first four broken-write exceptions restart the call, moving ioExCount from 0
                // up to 4; the fifth raises TransferErrored. Other exceptions get no handling
                // here.
                if (ioe.Message.Contains(EnStop) || ioe.Message.Contains(CnStop))
                {
                    if (ioExCount > 3)
                    {
                        TransferErrored?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                    ioExCount++;
                    throw new RestartCallException();
                }
            }
        }
        private void UploadTask2Item_Restart(object sender, int e)
        {
            // Rewinds OffsetPosition to the value captured in Start, so a restarted call resends
            // from the same point and not from after bytes already streamed.
            OffsetPosition = position;//位置初始化
        }
        /// <summary>
        /// 此处无需要处理撤销任务;因为 任务项出错撤销会抛出异常 异常里面已经处理了撤销任务
        /// </summary>
        private void UploadTask2Item_Errored(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            // Code 53 is logged as a CRC32 error, with the written and hashed byte counts, and the
            // call restarts.
            if (e.ResultData.Code == 53)
            {
                Logger.Error.LogFast("upload task2 crc32 error", new LoggerArgs(
                    string.Join(",", Current.TaskIdList), BlockIndex, ThreadIndex, BlockSize,uploadWrited,hashSize));
                throw new RestartCallException();
            }
            if (e.ResultData.Code == 74)
            {
                OffsetPosition = position;//位置还必须初始化 错误导致 已完成状态的错误了;
                this.IsBusy = true;/*停止大量控件的重绘 显示优化*/
                Logger.Error.LogFast("upload task2 heavy error", new LoggerArgs(string.Join(",", Current.TaskIdList),
                    "block:" + BlockIndex, _74index, "thread:" + ThreadIndex));
                //服务器繁忙;
                #region  load heavy config from remote json
                if (_74secondarr == null)
                {
                    // Only one thread fetches the wait table: the others sleep in 40 ms steps
                    // while _74loader is set, then check the array again.
                    while (_74loader)
                    {
                        Thread.Sleep(40);
                    }
                    if (_74secondarr == null)
                    {
                        _74loader = true;
                        // The table is fetched once per process. A 404, a failed reply or an empty
                        // reply falls back to four steps of 240, 360, 480 and 600 s, plus a random
                        // 0–4, 0–9, 0–19 or 0–29 s, since Random.Next excludes its upper bound.
                        var c = new ApiBasicItemResultData<Error74WaitRange[]>
                        {
                            Url = "/machine_haevy.json",
                            IsGnore404 = true/*下面有兜底*/
                        };
                        c.StartSync();
                        var k = c.Result;
                        if (k != null && k.IsSuccess() && k.Data != null)
                        {
                            _74secondarr = k.Data;
                        }
                        else
                        {
                            _74secondarr = new Error74WaitRange[]{
                                Error74WaitRange.New(240, 0, 5),
                                Error74WaitRange.New(360, 0, 10),
                                Error74WaitRange.New(480, 0, 20),
                                Error74WaitRange.New(600, 0, 30),
                            };
                        }

                        _74loader = false;
                    }
                }
                #endregion

                if (_74secondarr.Length > _74index)
                {
                    var v = _74secondarr[_74index];
                    // With _74index 1 and the default table, the wait is 360 + Random.Next(0, 10)
                    // seconds, for example 365.
                    var ssecond = v.FixSecond + Random.Next(v.RangeMin, v.RangeMax);
                    Logger.Error.LogFastV("upload task2 heavy error wait(second):",
                            ssecond,Current.Status, string.Join(",", Current.TaskIdList), ThreadIndex);
                    // Sleeps one second at a time so a stop is noticed within about a second. The
                    // wait ends early when the owner is neither transferring nor starting up as a
                    // test, and then returns without raising TransferErrored.
                    for (var i = 0; i < ssecond; i++)
                    {
                        Thread.Sleep(1000);
                        if (Current.Status != TransferStatus.Transfering &&
          (Current.Status != TransferStatus.Startuping || !this.IsTest))
                        {
                            Logger.Error.LogFastV("upload task2 error break ",
                              Current.Status, string.Join(",", Current.TaskIdList), ThreadIndex);
                            this.IsBusy = false;
                            return;
                        }
                    }
                    Logger.Error.LogFast("upload task2 heavy error continue", new LoggerArgs(
  string.Join(",", Current.TaskIdList), "block:" + BlockIndex, _74index, "thread:" + ThreadIndex,
  ssecond));
                    _74index++;
                    this.IsBusy = false;/*可以自己刷新显示了*/

                    // After a full wait the block restarts, and the Restart handler rewinds
                    // OffsetPosition.
                    throw new RestartCallException();
                }
                else
                {
                    // When the steps run out there are no more retries; the message is set and
                    // control falls through to TransferErrored below.
                    ErrorMsg = "上传失败-d";
                    this.IsBusy = false;
                }
            }
            // Every other error code, and a 74 reply with its back-off steps used up, ends here
            // with the raw reply logged.
            Logger.Error.LogFastV("upload task2 error", e.RawData);
            TransferErrored?.Invoke(this, e);
        }

        private void UploadTask2Item_Complated(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            if (!IsPaused)
            {
                // A null or different byte count compares unequal, so it is logged and the block
                // restarts; a paused item cancels instead of reporting completion.
                if (e.ResultData.Data == BlockSize)
                {
                    TransferCompleted?.Invoke(this, EventArgs.Empty);
                    return;
                }
                Logger.Error.LogFast("upload task2 complated bytes error", new LoggerArgs(
                    string.Join(",", Current.TaskIdList), BlockIndex, BlockSize, e.ResultData.Data, position, uploadWrited, hashSize));
                throw new RestartCallException();
            }
            Logger.Error.LogFast("upload task2 complated paused", new LoggerArgs(
                string.Join(",", Current.TaskIdList), BlockIndex));
            RTransferCancel();
        }

        public override void Start()
        {
            // InitHash runs before base.Start so hashvalue is already set. position keeps this
            // OffsetPosition for rewinds on restart.
            InitHash();
            position = OffsetPosition;
            // An absolute file offset: a block starting at 41,943,040 with 1,048,576 bytes already
            // sent gives 42,991,616.
            QueryParamters["position"] = (StartPosition + OffsetPosition).ToString();
            QueryParamters["__block_index"] = BlockIndex.ToString();//这里需要服务器重复区块过滤
            
            SetParamter("mthread", "1");/*新参数代表是否启一个线程*/
            SetParamterObject("id", Current.TaskIdList);
            SetParamter("filename", System.IO.Path.GetFileName(Current.Filename));
            Logger.Info.LogModels(new LogBodyModel("upload index StartX:{0}", BlockIndex),
               new LogBodyModel(true, "taskids:{0}", string.Join(";",Current.TaskIdList)));

            base.Start();
        }

        Int64 position;/*上次已传输的位置*/

        protected override void FillHost()
        {
            base.FillHost();//动态主机填充

            // After the base picks the host, the chosen host is also sent as the __ip__ parameter.
            SetParamter("__ip__", this.UsedCurrentHost);
        }

        /// <summary>
        /// Static, so every upload item shares one wait table and one loading flag.
        /// </summary>
        private static bool _74loader = false;
        private static Error74WaitRange[] _74secondarr = null;
        /// <summary>
        /// One Random shared by all items, used for the back-off jitter.
        /// </summary>
        private static Random Random = new Random();
        private struct Error74WaitRange
        {
            public int FixSecond { get; set; }
            public int RangeMin { get; set; }
            public int RangeMax { get; set; }

            public static Error74WaitRange New(int second, int min, int max)
            {
                return new Error74WaitRange()
                {
                    FixSecond = second,
                    RangeMin = min,
                    RangeMax = max,
                };
            }
        }

        TimeSpan ITransferItem.HttpUsingTime
        {
            get
            {
                // Explicit ITransferItem members that forward to the base values.
                return base.HttpUsingTime;
            }
        }

        int? ITransferItem.DataCenter
        {
            get
            {
                return base.DataCenter;
            }
            set
            {
                base.DataCenter = value;
            }
        }

        /// <summary>
        /// 完整性校验 仅上传时候设置新的hash参数
        /// （计算编译原始文件开始片段的hash）
        /// </summary>
        internal void InitHash()
        {
            // Runs only when the owner asks for upload hashes. The CRC32 goes out as hashvalue in
            // 8 uppercase hex digits, with hasher crc32.
            if (TransferItemBase.IsUploadBuildHash)
            {
                //文件起始hash修改 使用默认约2mb
                byte[] barr = new byte[2097152];
                //StartPosition 文件内部区块起始位置+ 位置 offsetPosition 为区块内部偏移量
                int rsize = 0; //已读总量
                CRC32Hash c = new CRC32Hash();
                c.InitCrc32();
                using (var fs = new System.IO.FileStream(Current.Filename,
                   System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    fs.Position = StartPosition + OffsetPosition; //初始化后  offsetPosition
                    // Reads 2 MB chunks from the block's current offset and hashes at most
                    // BlockSize bytes, stopping early at end of file. With BlockSize 5 MB: two
                    // full 2 MB chunks are hashed, then a third 2 MB read is cut by 6 MB − 5 MB,
                    // so its first 1 MB is hashed.
                    while (rsize < BlockSize)
                    {
                        var rrsize = fs.Read(barr, 0, 2097152);
           
                        if (rrsize == 0) //读取到文件末尾 直接跳出
                        {
                            break;
                        }

                        //本次读取后 还不够
                        if (rrsize == 2097152 && BlockSize > rsize + 2097152)
                        {
                            rsize += 2097152;
                            c.AppendBuffer(barr, 2097152);
                            continue;
                        }
                        //最后的情况 记录总量和 实际量长度 直接可以即赋与hash计算
                        rsize += rrsize; //当前实际刚好达到或者超过区块大小
                        if (BlockSize <= rsize)
                        {
                            //差值
                            hashSize = BlockSize;
                            c.AppendBuffer(barr, rrsize - (int)(rsize - BlockSize));
                            break;
                        }else
                        {
                            c.AppendBuffer(barr, rrsize);
                        }
                    }
                    
                }
                hashSize = rsize;
                //hash file
                string md5 = c.CalcCrcValue().ToString("X8");
                //设定Hash参数
                SetParamter("hashvalue", md5);
                SetParamter("hasher", "crc32");
            }
        }

        /// <summary>
        /// Kept for the diagnostics logged on CRC and byte-count errors.
        /// </summary>
        long uploadWrited = 0;
        long hashSize = 0;
        protected override void RewriteRequest(System.Net.HttpWebRequest request)
        {
            // The speed for this data center sets the chunk size and the throttling below;
            // DataCenter must have a value.
            var transferSpeed = TransferProcessService.GetTransferSpeed(DataCenter.Value, true);
            //设定资源
            Logger.Info.LogModels(new LogBodyModel("upload index:{0}", BlockIndex),
                new LogBodyModel(true, "taskids:{0}, {1}, {2}",
                string.Join(";", Current.TaskIdList),this.IsTest?"t"+ TransferUID: TransferUID, this.UsedCurrentHost),
                new LogBodyModel("speed:"+transferSpeed));

            // With buffering off, the body streams straight from disk, and the server expects
            // exactly BlockSize bytes because of the ContentLength header.
            request.AllowWriteStreamBuffering = false;
            request.ContentLength = BlockSize;//请求头大小
            request.Timeout = TimeoutMaxMS;

            //写请求体
            using (var bw = new System.IO.BinaryWriter(request.GetRequestStream()))
            {
                using (var fs = new System.IO.FileStream(Current.Filename,
                    System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {

                    Int64 writed = 0;
                    fs.Position = StartPosition + OffsetPosition;//初始化后  postion
                    int barsize = 4 * 1024 * 1024;/*默认每份缓存大小  4MB*/
                                                  // 计算传输速度 
                    if (transferSpeed > 0)
                    {
                        double d2 = transferSpeed * 1.0 / Current.MaxThreadCount;
                        if (d2 < 0.5)
                        {
                            barsize = 1 * 512 * 1024;
                        }
                        else if (d2 <= 1)
                        {
                            barsize = 1024 * 1024;//1MB
                        }
                        else if (d2 > 1 && d2 <= 2)
                        {

                            barsize = 2 * 1024 * 1024;//2MB
                        }
                    }
                    else
                    {
                        barsize = 10 * 1024 * 1024;//10MB
                    }
                    byte[] squeue = new byte[barsize];
                    var curr = 0;
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    // Each pass reads a chunk, trims it so the total never goes past BlockSize,
                    // writes it and advances OffsetPosition, so a pause ends the loop with
                    // OffsetPosition marking the bytes already written.
                    while (!IsPaused)
                    {
                        sw.Restart();
                        curr = fs.Read(squeue, 0, barsize);
                        if (curr <= 0)
                        {
                            break;
                        }
                        if (writed + curr > BlockSize)
                        {
                            curr = (int)(BlockSize - writed);
                        }
                        bw.Write(squeue, 0, curr);
                        OffsetPosition += curr;
                        writed += curr;
                        OnProcessChanged();
                        //取缓冲写入间隔
                        var writeinterval=GetUploadAwaitItem.GetWriteInterval();
                        if(writeinterval>0)  Thread.Sleep(writeinterval);
                        if (writed >= BlockSize)
                        {
                            break;
                        }

                        TransferProcessService.TransferSleep(0,transferSpeed, Current.MaxThreadCount,sw,curr);
                    }
                    uploadWrited = writed;
                }
                if(uploadWrited!=BlockSize)
                {
                    Logger.Error.LogFastV("upload writed not blocksize", uploadWrited, BlockSize);
                }
            }//end write
            if (IsTest)
            {
                Logger.Info.LogModels(new LogBodyModel("upload index ed 1:{0}", BlockIndex),
               new LogBodyModel(true, "taskids:{0}, {1}",
                string.Join(";", Current.TaskIdList), this.IsTest ? "t" + TransferUID : TransferUID));
            }
        }
        protected override void ReadResponse(System.Net.HttpWebResponse response)
        {
            base.ReadResponse(response);

            if (IsTest)
            {
                Logger.Info.LogModels(new LogBodyModel("upload index ed 2:{0}", BlockIndex),
               new LogBodyModel(true, "taskids:{0}, {1}",
                string.Join(";", Current.TaskIdList), this.IsTest ? "t" + TransferUID : TransferUID));
            }
        }
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            // Adds the task ids, block index, size and start position to each request's log entry,
            // and the owner's index display when LogPlus is on.
            if (LocalStorage.LogPlus)
            {
                loglist.Add(Current.CIndexShow());
            }
            loglist.Add($"ids:{string.Join(",", Current.TaskIdList)},index:" + BlockIndex
                + ",size:" + BlockSize.ToShowSizeText() + ",postion:" + this.StartPosition.ToShowSizeText()
                );
        }
    }
}
