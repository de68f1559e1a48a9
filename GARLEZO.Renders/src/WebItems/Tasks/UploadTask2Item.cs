/*
 * Uploads one block of a file for an UploadTask as a single streamed HTTP POST, and defines the
 * request that posts task ids and an elapsed time to the upload-finished path. Start hashes the
 * block when the task asks for it, saves the starting offset and fills the query; RewriteRequest
 * then streams the block from disk in throttled chunks while advancing OffsetPosition. The
 * server's reply is checked against BlockSize: a match raises TransferCompleted, while a mismatch,
 * a CRC failure or a short run of broken-connection IO errors throws RestartCallException, and the
 * Restart handler rewinds OffsetPosition to the saved start. Server code 74 makes the item wait
 * through escalating pauses taken from a wait table loaded once and shared by all instances, and
 * other failures raise TransferErrored.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders;
using GARLEZO.Renders.Models.Configs;
using GARLEZO.Renders.Services.Http.WebApis.Items.Renders;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Tasks.GetAwaits;
using GARLEZO.Renders.WebItems.Tasks.GetAwaits.from_share;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Each instance carries one block, given by StartPosition, OffsetPosition and BlockSize, and
    /// reports its outcome through TransferCompleted, TransferErrored and TransferTimeout rather
    /// than a return value.
    /// </summary>
    public class UploadTask2Item : TransferItem2<long?>, ITransferItem, ICanServerItem
    {

        public event EventHandler TransferCompleted;
        public event EventHandler TransferErrored;
        public event EventHandler TransferTimeout;

        /// <summary>
        /// Value of OffsetPosition captured in Start before any bytes of this attempt are written;
        /// the Restart and code 74 paths rewind OffsetPosition to it so a resend begins at the
        /// start of the block.
        /// </summary>
        private long position = 0;

        /// <summary>
        /// Chinese-localized and English forms of the IOException message matched in the exception
        /// handler, so a broken write connection is recognized in either system language.
        /// </summary>
        const string CnStop = "无法将数据写入传输连接";
        const string EnStop = "Unable to write data to the transport connection";
        public string UserLineTag { get; set; }
        /// <summary>
        /// Counts restarts caused by broken-connection IO errors on this instance; nothing here
        /// resets it, so the limit spans the item's whole life.
        /// </summary>
        int ioExCount = 0;

        /// <summary>
        /// Per-instance level into _74secondarr; each completed code 74 wait raises it by one, so
        /// repeated throttling waits longer until the table runs out.
        /// </summary>
        int _74index;
        /// <summary>
        /// Static flag set while one instance downloads the wait table; other instances that hit
        /// code 74 meanwhile poll it every 40 ms instead of downloading again.
        /// </summary>
        private static bool _74loader = false;
        /// <summary>
        /// Wait table shared by all instances, null until the first code 74 and never cleared here
        /// afterwards.
        /// </summary>
        static Error74WaitRange[] _74secondarr = null;
        /// <summary>
        /// Shared source for the random extra added to each throttling wait.
        /// </summary>
        private static Random Random = new Random();

        /// <summary>
        /// Sets upload defaults and subscribes this instance's own handlers to the base events;
        /// RequestTimeout takes TimeoutMaxMS, the same value RewriteRequest later gives the
        /// HttpWebRequest.
        /// </summary>
        public UploadTask2Item()
        {
            this.ProcessChangedBlank = TimeSpan.FromMilliseconds(100);
            TimeoutAutoRestartCount = 3;
            Url = "api/v1/quavera/task/upload";
            Method = "POST";
            this.Complated += UploadTask2Item_Complated;
            this.Errored += UploadTask2Item_Errored;
            this.Restart += UploadTask2Item_Restart;
            this.Exception += UploadTask2Item_Exception;
            this.GiveUpCaller += UploadTask2Item_GiveUpCaller;
            this.UsedTimeoutZoom = false;
            base.RequestTimeout = TimeoutMaxMS;
            IsUpload = true;
        }

        private void UploadTask2Item_GiveUpCaller(object sender, EventArgs e)
        {
            //放弃的时候执行 通知服务器传输停止
            base.RTransferCancel();
        }

        /// <summary>
        /// A transfer already Stopped or Errored ends handling at once with StopCallException, so
        /// none of the timeout or restart checks below run.
        /// </summary>
        private void UploadTask2Item_Exception(object sender, ApiExceptionArgs e)
        {

            if (TransferItemBase.Status == TransferStatus.Stopped || TransferItemBase.Status == TransferStatus.Errored)
            {
                throw new StopCallException();
            }

            // A WebException only raises TransferTimeout and then falls through: a real timeout
            // always counts, while a cancelled request counts only when the HTTP call ran longer
            // than 133000 ms, so a cancel after 140 s is reported and one after 10 s is not.
            if (e.Exception is WebException webException)
            {
                if (webException.Status == WebExceptionStatus.Timeout)
                {
                    TransferTimeout?.Invoke(this, EventArgs.Empty);
                }
                else if (webException.Status == WebExceptionStatus.RequestCanceled)
                {
                    if (HttpUsingTime.TotalMilliseconds > 133000)
                    {
                        TransferTimeout?.Invoke(this, EventArgs.Empty);
                    }
                }
            }



            // Broken-connection IO errors restart the call while ioExCount is 0 to 3, giving four
            // restarts; the fifth such error raises TransferErrored instead, and other
            // IOExceptions are not handled here.
            if (e.Exception is IOException ioException)
            {
                if (ioException.Message.Contains(EnStop) || ioException.Message.Contains(CnStop))
                {
                    if (ioExCount > 3)
                    {
                        TransferErrored?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        ioExCount++;
                        throw new RestartCallException();

                    }
                }
            }

        }

        /// <summary>
        /// Rewinds OffsetPosition to the block start saved in Start, undoing the per-chunk advances
        /// RewriteRequest made during the failed attempt.
        /// </summary>
        private void UploadTask2Item_Restart(object sender, int e)
        {
            this.OffsetPosition = position;
        }

        /// <summary>
        /// Handles a reply the API marked as failed, switching on ResultData.Code: code 53 restarts
        /// without raising TransferErrored, code 74 waits and restarts until the wait table is used
        /// up, an interrupted wait returns silently, and any other code or an exhausted code 74
        /// ends at TransferErrored.
        /// </summary>
        private void UploadTask2Item_Errored(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            //CRC32校验失败
            if (e.ResultData.Code == 53)
            {
                // Logs the written bytes and the hashed size beside BlockSize, so a difference
                // between what was hashed and what was sent can be seen.
                Logger.Error.LogFast("【上传错误】CRC32校验失败",
                    new LoggerArgs(
                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                        $"块索引:{BlockIndex}",
                        $"线程:{ThreadIndex}",
                        "块大小:" + BlockSize.ToShowSizeText(),
                        "已写入:" + uploadWrited.ToShowSizeText(),
                        "哈希大小:" + hashSize.ToShowSizeText(),
                        $"文件:{Path.GetFileName(Current.Filename)}"));
                throw new RestartCallException();
            }

            //带宽限流
            if (e.ResultData.Code == 74)
            {
                // Rewinds to the block start at once; IsBusy stays true for the whole wait, and
                // every exit below clears it again.
                this.OffsetPosition = position;
                IsBusy = true;

                Logger.Error.LogFast("【上传错误】服务器负载过高",
                    new LoggerArgs(
                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                        $"块索引:{BlockIndex}",
                        $"线程:{ThreadIndex}",
                        $"重试级别:{_74index}",
                        $"文件:{Path.GetFileName(Current.Filename)}"));

                // Checked again after waiting on _74loader, so an instance that waited on
                // another's load uses that table instead of downloading it a second time.
                if (_74secondarr == null)
                {

                    while (_74loader)
                    {
                        System.Threading.Thread.Sleep(40);
                    }

                    if (_74secondarr == null)
                    {
                        _74loader = true;

                        // Loads the table synchronously, ignoring a 404; a failed or unsuccessful
                        // result, or null data, falls back to the four built-in levels.
                        var _tempapi = new ApiBasicItemResultData<Error74WaitRange[]>();
                        _tempapi.Url = "/machine_haevy.json";
                        _tempapi.IsGnore404 = true;
                        _tempapi.StartSync();
                        if (_tempapi.Result is ApiResultBasic<Error74WaitRange[]> r && r.IsSuccess() && r.Data != null)
                        {
                            _74secondarr = r.Data;
                        }
                        else
                        {
                            // Built-in levels: a fixed wait of 240, 360, 480 or 600 seconds plus a
                            // random extra of 0 to 4, 0 to 9, 0 to 19 or 0 to 29 seconds.
                            _74secondarr = new Error74WaitRange[]
                            {
                                Error74WaitRange.New(240,0,5),
                                Error74WaitRange.New(360,0,10),
                                Error74WaitRange.New(480,0,20),
                                Error74WaitRange.New(600,0,30)
                            };
                        }

                        _74loader = false;
                    }
                }

                // While a level remains, the item waits and restarts; with the built-in table, the
                // fifth code 74 on one item finds _74index equal to 4 and gives up.
                if (_74secondarr.Length > _74index)
                {
                    var item = _74secondarr[_74index];
                    // Random.Next excludes its upper bound, so level 0 of the built-in table gives
                    // 240 plus 0 to 4, a wait of 240 to 244 seconds.
                    var waitSeconds = item.FixSecond + Random.Next(item.RangeMin, item.RangeMax);

                    Logger.Error.LogFast("【上传限流】开始等待",
                        new LoggerArgs(
                            $"任务ID:{string.Join(",", Current.TaskIdList)}",
                            $"线程:{ThreadIndex}",
                            $"等待时间:{waitSeconds}秒",
                            $"任务状态:{Current.Status}",
                            $"重试级别:{_74index}"));

                    // Sleeps in one-second steps so a status change ends the wait within about a
                    // second; any status other than Transfering returns without restarting or
                    // raising TransferErrored, except Startuping during a test, which keeps
                    // sleeping.
                    for (int waited = 0; waited < waitSeconds; waited++)
                    {
                        System.Threading.Thread.Sleep(1000);

                        if (Current.Status != TransferStatus.Transfering)
                        {
                            if (Current.Status == TransferStatus.Startuping && IsTest)
                            {
                                //这个状态下要进入睡眠
                            }
                            else
                            {
                                //状态已变化
                                Logger.Error.LogFast("【上传限流】等待中断",
                                    new LoggerArgs(
                                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                                        $"线程:{ThreadIndex}",
                                        $"当前状态:{Current.Status}",
                                        $"已等待:{waited}秒"));

                                IsBusy = false;
                                return;
                            }

                        }
                    }

                    Logger.Error.LogFast("【上传限流】等待完成继续上传",
                        new LoggerArgs(
                            $"任务ID:{string.Join(",", Current.TaskIdList)}",
                            $"块索引:{BlockIndex}",
                            $"线程:{ThreadIndex}",
                            $"重试级别:{_74index}",
                            $"等待时间:{waitSeconds}秒"));

                    // Raised only after a full wait, so an interrupted wait does not move this
                    // item to a longer level.
                    _74index++;

                    IsBusy = false;
                    throw new RestartCallException();
                }
                else
                {
                    // Sets the message the owner sees, then falls through to TransferErrored
                    // below.
                    this.ErrorMsg = "上传失败-服务器负载过高";

                    Logger.Error.LogFast("【上传失败】服务器负载过高，达到最大重试次数",
                        new LoggerArgs(
                            $"任务ID:{string.Join(",", Current.TaskIdList)}",
                            $"块索引:{BlockIndex}",
                            $"线程:{ThreadIndex}",
                            $"文件:{Path.GetFileName(Current.Filename)}"));

                    IsBusy = false;
                }
            }
            else
            {
                // The raw reply is logged as well, since an unknown code gets no handling beyond
                // TransferErrored.
                Logger.Error.LogFast("【上传错误】未知错误",
                    new LoggerArgs(
                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                        $"块索引:{BlockIndex}",
                        $"线程:{ThreadIndex}",
                        $"错误代码:{e.ResultData.Code}",
                        $"错误消息:{e.ResultData.Msg}",
                        $"原始数据:{e.RawData}",
                        $"文件:{Path.GetFileName(Current.Filename)}"));
            }

            TransferErrored?.Invoke(this, e);

        }

        /// <summary>
        /// Handles a successful API reply, whose Data is the byte count the server reports for this
        /// block; only a count equal to BlockSize completes the block, and a different or null
        /// count throws RestartCallException so the block is sent again.
        /// </summary>
        private void UploadTask2Item_Complated(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            //暂停的时候也会收到回应 所以判断下暂停状态 当暂停时丢弃回应
            if (IsPaused == false)
            {
                if (e.ResultData.Data == BlockSize)
                {
                    //回执值是BlockSize的大小时，传输正常直接返回上传成功
                    Logger.Info.LogFast("【上传成功】块上传完成",
                        new LoggerArgs(
                            $"任务ID:{string.Join(",", Current.TaskIdList)}",
                            $"块索引:{BlockIndex}",
                            $"块大小:{BlockSize.ToShowSizeText()}",
                            $"线程:{ThreadIndex}",
                            $"文件:{Path.GetFileName(Current.Filename)}"));
                    TransferCompleted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Logger.Error.LogFast("【上传错误】返回字节数不匹配",
                        new LoggerArgs(
                            $"任务ID:{string.Join(",", Current.TaskIdList)}",
                            $"块索引:{BlockIndex}",
                            $"期望大小:{BlockSize.ToShowSizeText()}",
                            $"返回大小:{e.ResultData.Data.GetValueOrDefault().ToShowSizeText()}",
                            $"位置偏移:{position.ToShowSizeText()}",
                            $"已写入:{uploadWrited.ToShowSizeText()}",
                            $"哈希大小:{hashSize.ToShowSizeText()}",
                            $"文件:{Path.GetFileName(Current.Filename)}"));
                    throw new RestartCallException();
                }


            }
            else
            {
                // A reply arriving while paused is dropped and RTransferCancel is called instead
                // of completing.
                Logger.Info.LogFast("【上传取消】任务已暂停",
                    new LoggerArgs(
                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                        $"块索引:{BlockIndex}",
                        $"文件:{Path.GetFileName(Current.Filename)}"));
                this.RTransferCancel();
            }
        }

        /// <summary>
        /// InitHash runs before position is captured and reads from StartPosition + OffsetPosition,
        /// the same offset sent as the position parameter and used by RewriteRequest, so hash,
        /// query and body cover the same bytes; for example, StartPosition 100 MB with
        /// OffsetPosition 0 sends position=104857600.
        /// </summary>
        public override void Start()
        {
            InitHash();
            position = this.OffsetPosition;

            this.QueryParamters["position"] = (this.StartPosition + OffsetPosition).ToString();
            this.QueryParamters["__block_index"] = BlockIndex.ToString();

            //强制上传线程数
            this.SetParamter("mthread", "1");
            // Sends every task id of the UploadTask and only the bare file name, not its full
            // path.
            this.SetParamterObject("id", Current.TaskIdList);
            this.SetParamter("filename", Path.GetFileName(Current.Filename));
            Logger.Info.LogFast("【上传开始】块传输启动",
                new LoggerArgs(
                    $"任务ID:{string.Join(",", Current.TaskIdList)}",
                    $"块索引:{BlockIndex}",
                    $"起始位置:{(StartPosition + OffsetPosition).ToShowSizeText()}",
                    $"块大小:{BlockSize.ToShowSizeText()}",
                    $"线程:{ThreadIndex}",
                    $"文件:{Path.GetFileName(Current.Filename)}"));
            base.Start();
        }

        /// <summary>
        /// Casts TransferItemBase to UploadTask; an item attached to any other transfer type throws
        /// InvalidCastException on access.
        /// </summary>
        UploadTask Current
        {
            get { return (UploadTask)TransferItemBase; }
        }


        /// <summary>
        /// Calls the base first, so __ip__ carries UsedCurrentHost as it stands after the base has
        /// filled the host.
        /// </summary>
        protected override void FillHost()
        {
            base.FillHost();
            this.SetParamter("__ip__", base.UsedCurrentHost);

        }


        /// <summary>
        /// Explicit interface members forward to the base, so ITransferItem callers read the same
        /// timing and data-center values.
        /// </summary>
        TimeSpan ITransferItem.HttpUsingTime => base.HttpUsingTime;

        int? ITransferItem.DataCenter
        {
            get { return base.DataCenter; }
            set { base.DataCenter = value; }
        }

        /// <summary>
        /// Only when the transfer asks for an upload hash, computes a CRC32 over at most BlockSize
        /// bytes from StartPosition + OffsetPosition, reading 2 MB at a time, and hashes only what
        /// was read if end of file comes first; the result goes out as hashvalue, 8 uppercase hex
        /// digits, with hasher=crc32, so it must match exactly the bytes RewriteRequest sends.
        /// </summary>
        internal void InitHash()
        {
            if (TransferItemBase.IsUploadBuildHash)
            {
                byte[] buffer = new byte[2 * 1024 * 1024];
                int totalRead = 0;
                CRC32Hash cRC32Hash = new CRC32Hash();
                cRC32Hash.InitCrc32();
                using (FileStream fileStream = new FileStream(Current.Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fileStream.Position = StartPosition + OffsetPosition;
                    while (totalRead < BlockSize)
                    {
                        int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        totalRead += bytesRead;
                        if (BlockSize <= totalRead)
                        {
                            hashSize = BlockSize;
                            // Trims the last chunk to the block end. For example, BlockSize 5 MB
                            // reads 2+2+2 MB, so totalRead is 6 MB and only 1 MB of the last chunk is
                            // hashed.
                            cRC32Hash.AppendBuffer(buffer, bytesRead - (int)(totalRead - BlockSize));
                            break;
                        }
                        cRC32Hash.AppendBuffer(buffer, bytesRead);
                    }
                }
                // hashSize keeps the byte count read, which only the log lines use.
                hashSize = totalRead;
                string value = cRC32Hash.CalcCrcValue().ToString("X8");
                base.SetParamter("hashvalue", value);
                base.SetParamter("hasher", "crc32");
            }
        }

        /// <summary>
        /// Sizes kept for diagnostics: hashSize from InitHash and uploadWrited, the bytes the last
        /// RewriteRequest wrote; both appear in the error logs.
        /// </summary>
        long hashSize = 0;
        long uploadWrited = 0;


        /// <summary>
        /// Writes the request body, BlockSize bytes of the file from StartPosition +
        /// OffsetPosition, in chunks sized by the speed limit; OffsetPosition grows by each chunk
        /// written, which is why restarts must rewind it to position.
        /// </summary>
        protected override void RewriteRequest(HttpWebRequest request)
        {

            var speed = TransferProcessService.GetTransferSpeed((int)DataCenter, true);

            Logger.Info.LogFast("【上传进行】数据传输",
                    new LoggerArgs(
                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                        $"块索引:{BlockIndex}",
                        $"传输ID:{ (IsTest ? "测试-" + TransferUID : TransferUID)}",
                        $"服务器:{UsedCurrentHost}",
                        $"限速:{speed}MB/s",
                        $"块大小:{BlockSize.ToShowSizeText()}",
                        $"线程:{ThreadIndex}"));

            // ContentLength must be set to BlockSize because buffering is off, and the body must
            // then be exactly that many bytes, which the loop below caps against.
            request.AllowWriteStreamBuffering = false;
            //关闭写入流缓冲 否则会分配完整数据大小的内存 导致大量内存被耗用
            request.ContentLength = BlockSize;
            request.Timeout = TimeoutMaxMS;
            using (var stream = new BinaryWriter(request.GetRequestStream()))
            {
                using (var f = new FileStream(Current.Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long blockWrited = 0;
                    f.Position = StartPosition + OffsetPosition;
                    // Chunk size follows the per-thread speed, speed / MaxThreadCount: below 0.5
                    // gives 512 KB, up to 1 gives 1 MB, up to 2 gives 2 MB, above 2 keeps 4 MB,
                    // and a speed of 0 or less gives 10 MB; for example, speed 4 over 8 threads is
                    // 0.5, so chunks are 1 MB.
                    int chunkSize = 4 * 1024 * 1024;
                    if (speed > 0)
                    {
                        var fspeed = ((double)speed / (double)Current.MaxThreadCount);
                        if (fspeed < 0.5)
                        {
                            chunkSize = 512 * 1024;
                        }
                        else if (fspeed <= 1)
                        {
                            chunkSize = 1024 * 1024;
                        }
                        else if (fspeed <= 2)
                        {
                            chunkSize = 2 * 1024 * 1024;
                        }
                    }
                    else
                    {
                        chunkSize = 10 * 1024 * 1024;
                    }
                    byte[] wtemp = new byte[chunkSize];
                    int rlen;
                    Stopwatch stopwatch = new Stopwatch();
                    // Stops on pause, at end of file, or once BlockSize bytes are written; a pause
                    // or short file leaves fewer than BlockSize bytes written, which is logged
                    // after the loop.
                    while (!IsPaused)
                    {
                        stopwatch.Restart();
                        rlen = f.Read(wtemp, 0, chunkSize);
                        if (rlen <= 0)
                        {
                            break;
                        }

                        // Trims the last chunk so the body never exceeds BlockSize; a 5 MB block
                        // read in 2 MB chunks writes 2, 2 and then 1 MB.
                        if ((blockWrited + rlen) > BlockSize)
                        {
                            rlen = (int)(BlockSize - blockWrited);
                        }

                        stream.Write(wtemp, 0, rlen);
                        this.OffsetPosition += rlen;
                        blockWrited += rlen;
                        this.OnProcessChanged();

                        // Extra pause from GetUploadAwaitItem, in milliseconds as passed to
                        // Thread.Sleep, applied after every chunk including the last.
                        var upAwaitDelay = GetUploadAwaitItem.GetWriteInterval();
                        if (upAwaitDelay > 0)
                        {
                            System.Threading.Thread.Sleep(upAwaitDelay);
                        }

                        if (blockWrited >= BlockSize)
                        {
                            break;
                        }

                        // Speed throttling runs only between chunks; the stopwatch, restarted
                        // before each read, gives it the time the chunk took.
                        TransferProcessService.TransferSleep(0, speed, Current.MaxThreadCount, stopwatch, rlen);
                    }
                    // Recorded whether the loop finished or stopped early, so the completion and
                    // error logs show the real amount sent.
                    this.uploadWrited = blockWrited;
                }
                if (uploadWrited != BlockSize)
                {

                    Logger.Error.LogFast("【上传错误】实际写入大小与块大小不匹配",
                        new LoggerArgs(
                            $"任务ID:{string.Join(",", Current.TaskIdList)}",
                            $"块索引:{BlockIndex}",
                            $"实际写入:{uploadWrited.ToShowSizeText()}",
                            $"块大小:{BlockSize.ToShowSizeText()}",
                            $"线程:{ThreadIndex}",
                            $"文件:{Path.GetFileName(Current.Filename)}"));
                }
            }
            if (IsTest)
            {
                Logger.Info.LogFast("【上传测试】数据写入完成",
                    new LoggerArgs(
                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                        $"块索引:{BlockIndex}",
                        $"测试传输ID:t{TransferUID}",
                        $"已写入:{uploadWrited.ToShowSizeText()}",
                        $"文件:{Path.GetFileName(Current.Filename)}"));
            }


        }
        /// <summary>
        /// The base does the reading; this override only adds a log line for test transfers.
        /// </summary>
        protected override void ReadResponse(HttpWebResponse response)
        {

            base.ReadResponse(response);

            if (IsTest)
            {
                Logger.Info.LogFast("【上传测试】服务器响应处理完成",
                    new LoggerArgs(
                        $"任务ID:{string.Join(",", Current.TaskIdList)}",
                        $"块索引:{BlockIndex}",
                        $"测试传输ID:t{TransferUID}",
                        $"响应状态:{response.StatusCode}",
                        $"文件:{Path.GetFileName(Current.Filename)}"));
            }



        }

        /// <summary>
        /// Adds the task's CIndexShow text only when LocalStorage.LogPlus is on, then always a line
        /// with task ids, block index, block size and StartPosition without OffsetPosition.
        /// </summary>
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            if (GARLEZO.Basic.LocalStorage.LogPlus)
            {
                loglist.Add(Current.CIndexShow());
            }

            loglist.Add($"ids:{string.Join(",", Current.TaskIdList)},index:{BlockIndex},size:{BlockSize.ToShowSizeText()},postion:{StartPosition.ToShowSizeText()}");
        }

        /// <summary>
        /// One throttling level, either built in or read from the downloaded table: a fixed wait in
        /// seconds plus a random extra from Random.Next(RangeMin, RangeMax), which includes
        /// RangeMin and excludes RangeMax.
        /// </summary>
        private struct Error74WaitRange
        {
            public int FixSecond { get; set; }
            public int RangeMin { get; set; }
            public int RangeMax { get; set; }

            public static Error74WaitRange New(int second, int min, int max)
            {
                return new Error74WaitRange { FixSecond = second, RangeMin = min, RangeMax = max };
            }
        }
    }



    /// <summary>
    /// Posts task ids and an upload time to the upload-finished path; Ids and UploadTimespan are
    /// kept directly in the request parameters as id and time rather than in fields.
    /// </summary>
    class UploadFileFinishedItem : ApiBasicItemSimple, ICanServerItem
    {
        public int Server { get; set; }

        public List<long> Ids
        {
            get => GetParamterObject<List<long>>("id");
            set => SetParamterObject("id", value);
        }

        public string UploadTimespan
        {
            get { return GetParamter("time"); }
            set { SetParamter("time", value); }
        }

        public UploadFileFinishedItem()
        {
            Url = "api/v1/quavera/task/uploadfinished";
            Method = "POST";
            UsedSystemThreadPool = true;
        }

        /// <summary>
        /// Logs the ids and the time with an ms suffix, so the log reads the time value as
        /// milliseconds.
        /// </summary>
        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            loglist.Add("【上传完成通知】任务ID:" + string.Join(",", Ids) + ",耗时:" + UploadTimespan + "ms");
        }
    }
}
