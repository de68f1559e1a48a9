/*
 * Downloads one byte range of a task's frame file with a ranged GET. The bytes go into a side file
 * named after the target plus .dl, and a placeholder image is copied under the target name itself.
 * RewriteRequest sets the range from StartPosition and BlockSize. ReadResponse streams the body
 * with speed-based throttling and an optional CRC32. Results reach the caller through the base
 * DoComplate and DoError calls and through the three Transfer events. The exception handler turns
 * 404 responses into errors and retries timeouts up to three times; most other failures inside
 * ReadResponse throw RestartCallException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using SolreRa.Shared.Recorder;
using System.Diagnostics;
using GARLEZO.Basic;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.Extends;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class DownloadFrame2Item : TransferItem2<object>, ITransferItem,ICanServerItem
    {
        /// <summary>
        /// Suffix of the file that actually receives the downloaded bytes; the target name only
        /// gets the placeholder copy.
        /// </summary>
        public const string DownloadingFileExt = ".dl";

        /// <summary>
        /// One download can raise TransferErrored from the exception handler, the Errored handler
        /// or ReadResponse, in addition to the base result calls.
        /// </summary>
        public event EventHandler TransferCompleted;
        public event EventHandler TransferErrored;
        public event EventHandler TransferTimeout;

        /// <summary>
        /// Kept in the request parameters under subid, so reads and writes go straight to the
        /// parameter store.
        /// </summary>
        public string SubUserId
        {
            get => GetParamter("subid");
            set => SetParamter("subid", value);
        }
        public string FrameIndex { get; set; }
        public string RangeKey { get; set; }
        public string HashValue { get; set; }
        /// <summary>
        /// When true, ReadResponse runs a CRC32 over every byte it writes and sets HashValue. When
        /// false, HashValue keeps whatever value it had.
        /// </summary>
        public bool CheckDownloadHash { get; set; }

        TimeSpan ITransferItem.HttpUsingTime => HttpUsingTime;
        int? ITransferItem.DataCenter { get => DataCenter; set => DataCenter = value; }

        /// <summary>
        /// Casts the base transfer object on every use, so TransferItemBase must be a DownloadFrame
        /// before any download or logging code runs.
        /// </summary>
        DownloadFrame Current => (DownloadFrame)TransferItemBase;
        public DownloadFrame2Item() : base()
        {
            Url = "api/v1/quavera/task/download";
            Exception += DownloadFrame2Item_Exception;
            Errored += DownloadFrameItem_Errored;
            // The whole block is read inside one request, and TimeoutMaxMS is its timeout.
            RequestTimeout = TimeoutMaxMS;
        }
        private void DownloadFrame2Item_Exception(object sender, ApiExceptionArgs e)
        {

            if (e.Exception is WebException)
            {
                var exStatus = (e.Exception as WebException);
                // A 404 response becomes an error result with code 404 sent through DoError. It
                // skips the generic error event and the log below.
                if (
                    exStatus.Response != null &&
                    exStatus.Response is HttpWebResponse &&
                    (exStatus.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound
                    )
                {
                    DoError(new ApiEventArgs<ApiResultBasic<object>>(
                        new ApiResultBasic<object>()
                        {
                            Code = 404
                        })
                    );
                    return;
                }
                if (exStatus.Status == WebExceptionStatus.Timeout)
                {
                    // The first three timeouts (TimeoutRestartCount 0, 1 and 2) throw
                    // RestartCallException. From the fourth on, TransferTimeout is raised and
                    // nothing is logged.
                    if (TimeoutRestartCount < 3) throw new RestartCallException();
                    TransferTimeout?.Invoke(this, EventArgs.Empty);
                    return;
                }
            }
            // Any other exception is reported as an error, then logged.
            TransferErrored?.Invoke(this, EventArgs.Empty);
            SolreRa.Shared.Recorder.Logger.Error.LogModelList(new List<LogBodyModel>()
            {
                new LogBodyModel("downloadFrame2Item:"),
                new LogBodyModel(true,(sender as DownloadFrame2Item).Url),
                new LogBodyModel(true,HttpUsingTime.ToString()),
                new LogBodyModel(true,e.Exception.ToString())
            });
        }

        /// <summary>
        /// Logs the first task id, the frame index, the file name and the server's code and
        /// message, then raises TransferErrored.
        /// </summary>
        private void DownloadFrameItem_Errored(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            Logger.Info.LogModelListV(new List<LogBodyModel>()
            {
                new LogBodyModel("DownloadError:  "),
                new LogBodyModel(true,"TaskId: {0}, FrameIndex: {1}, FName: {2}，ErrorCode:{3}，Msg:{4}",Current.TaskIdList.FirstOrDefault(),FrameIndex,Current.Filename,e.ResultData.Code,e.ResultData.Msg)
            });
            TransferErrored?.Invoke(this, EventArgs.Empty);
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            base.RewriteRequest(request);
            ///设置Request的Range范围
            request.AddRange(StartPosition, BlockSize + StartPosition - 1);
            // For StartPosition 8388608 and BlockSize 4194304 this gives bytes=8388608-12582911,
            // the same inclusive range passed to AddRange above.
            RangeKey = string.Format("bytes={0}-{1}", StartPosition, BlockSize + StartPosition - 1);
        }

        private static readonly object locker = new object();
        private static string tempFile = null;
        /// <summary>
        /// Built once from the application base directory and shared by all instances. This file is
        /// copied to any target name that does not exist yet.
        /// </summary>
        private static string TempFile
        {
            get {
                if (tempFile == null)
                {
                    tempFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "downloading.jpg");
                }
                return tempFile;
            }
        }

        /// <summary>
        /// One mebibyte (1048576) as a float; both buffer sizes are multiples of it.
        /// </summary>
        private const float mtu = 1 * 1024 * 1024f;
        /// <summary>
        /// 通过地址返回请求对象
        /// </summary>
        protected override void ReadResponse(HttpWebResponse response)
        {
            // A JSON body goes to the base reader, and no directory or file is touched.
            if (response.ContentType.ToLower().StartsWith("application/json"))
            {
                base.ReadResponse(response);
                return;
            }
            OffsetPosition = 0;
            // threadSpan is the number of whole blocks in the file, capped at MaxThreadCount.
            // FileSize 10485760 with BlockSize 4194304 gives 2.5, so 2 when the cap is 4; a file
            // smaller than one block gives 0. threadSpan and speed are both passed to
            // TransferSleep.
            double fileCountDbl = Current.FileSize * 1.0 / BlockSize;
            var threadSpan = fileCountDbl > Current.MaxThreadCount ? Current.MaxThreadCount : (int)fileCountDbl;
            // This line is outside the try block, so DataCenter must have a value; reading Value
            // on an empty one throws straight out of ReadResponse.
            var speed = TransferProcessService.GetTransferSpeed(DataCenter.Value);

            Logger.Info.LogFastV("begin download m: ", Current.Filename, BlockSize, StartPosition, TransferUID, "speed:" + speed, "MaxThread:" + Current.MaxThreadCount);
            var res = new ApiEventArgs<ApiResultBasic<object>>(new ApiResultBasic<object>());
            try
            {
                string FilePath = Path.GetDirectoryName(Current.Filename);
                if (!System.IO.Directory.Exists(FilePath))
                {
                    System.IO.Directory.CreateDirectory(FilePath);
                }                
                // Only 200 and 206 are treated as file data. Any other status becomes code 9999
                // through DoError.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.PartialContent)
                {
                    if (!File.Exists(Current.Filename))
                    {
                        // Checked again under a lock shared by all instances, so parallel block
                        // downloads of one file make the placeholder copy only once.
                        lock (locker)
                        {
                            if (!File.Exists(Current.Filename))
                            {
                                File.Copy(TempFile, Current.Filename, true);
                            }
                        }
                    }                    
                    using (BinaryReader br = new BinaryReader(response.GetResponseStream()))
                    {
                        ///文件指定位置
                        long start = 0;
                        byte[] wrote;
                        // Opened with read-write sharing so other blocks of the same file can
                        // write their own ranges at the same time. Writing starts at this block's
                        // StartPosition.
                        using (FileStream fileStream = new FileStream(Current.Filename + DownloadingFileExt, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            fileStream.Position = StartPosition + OffsetPosition;

                            try
                            {
                                // A speed of 0 gets the larger buffer. The buffer size caps how
                                // many bytes each read, and so each throttle step, handles.
                                if (speed == 0)
                                {
                                    wrote = new byte[(int)(10 * mtu)];//10 mb
                                }
                                else
                                {
                                    wrote = new byte[(int)(4* mtu)];//4 mb
                                }

                                int c;
                                Stopwatch stopWatch = new Stopwatch();
                               
                                if (CheckDownloadHash)
                                {
                                    CRC32Hash oCrc32 = new CRC32Hash();
                                    oCrc32.InitCrc32();

                                    // Each pass reads up to one buffer, writes it, adds it to the
                                    // CRC, advances OffsetPosition, reports progress, and lets
                                    // TransferSleep throttle by the byte count and read time. A
                                    // pause stops the loop between reads.
                                    while (!IsPaused)
                                    {
                                        stopWatch.Restart();
                                        c = br.Read(wrote, 0, wrote.Length);
                                        if (c == 0)
                                        {
                                            break;
                                        }
                                        fileStream.Write(wrote, 0, c);
                                        oCrc32.AppendBuffer(wrote, c);
                                        OffsetPosition += c;
                                        OnProcessChanged();
                                        TransferProcessService.TransferSleep(1, speed, threadSpan, stopWatch, c);
                                    }
                                    ulong crcValue = oCrc32.CalcCrcValue();
                                    var hashStr = crcValue.ToString("x8");
                                    // The hash counts as plain only when exactly BlockSize bytes
                                    // arrived. For example, 3000000 of 4194304 bytes gives
                                    // errhash- followed by the eight hex digits.
                                    if (OffsetPosition == BlockSize)
                                    {
                                        HashValue = hashStr;
                                    }
                                    else
                                    {
                                        HashValue = "errhash-" + hashStr;
                                    }
                                    if (LocalStorage.LogPlus)
                                    {
                                        SolreRa.Shared.Recorder.Logger.Info.LogFastV("download hash record:", string.Join(",", Current.TaskIdList), Current.Filename, OffsetPosition, StartPosition.ToShowSizeText(), BlockSize.ToShowSizeText(), HashValue, "isall:" + (OffsetPosition == BlockSize));
                                    }
                                }
                                else
                                {
                                    // The same loop without the CRC; HashValue is not changed on
                                    // this path.
                                    while (!IsPaused)
                                    {
                                        stopWatch.Restart();
                                        c = br.Read(wrote, 0, wrote.Length);
                                        if (c == 0)
                                        {
                                            break;
                                        }
                                        fileStream.Write(wrote, 0, c);
                                        OffsetPosition += c;
                                        OnProcessChanged();
                                        TransferProcessService.TransferSleep(1, speed, threadSpan, stopWatch, c);
                                    }
                                } 
                            }
                            catch (IOException ex)
                            {
                                // An IO failure on the stream or the file ends the block as an
                                // error, with the message kept in ErrorMsg. It is not retried
                                // here.
                                ErrorMsg = ex.Message;
                                Logger.Error.LogFastV("downloaderror: exexe ", ex.ToString());
                                TransferErrored?.Invoke(this, EventArgs.Empty);
                                return;
                            }
                            catch (Exception exx)
                            {
                                Logger.Error.LogFastV("downloaderror: exexe ", exx.ToString());
                                // This exception is caught by the outer handler, logged a second
                                // time and thrown again as a new RestartCallException.
                                throw new RestartCallException();
                            }
                            if (IsPaused)
                            {
                                // A paused block sets OffsetPosition back to 0 and returns without
                                // completing. The bytes already written stay in the .dl file.
                                OffsetPosition = start;
                                return;
                            }
                        }
                    }
                    // Completion is reported to the base first. Then a block whose request took
                    // more than 136 seconds raises TransferTimeout instead of TransferCompleted,
                    // even though its bytes were written.
                    DoComplate(res);
                    
                    if (HttpUsingTime > TimeSpan.FromMilliseconds(135000) + TimeSpan.FromSeconds(1))
                    {
                        TransferTimeout?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                       TransferCompleted?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    res.ResultData.Code = 9999;
                    DoError(res);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An access failure, for example while creating the directory or copying the
                // placeholder, is reported with ErrorCode 1 and an empty message, without a retry.
                ErrorCode = 1;
                ErrorMsg = "";
                TransferErrored?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error.LogFast("downloaderror ex:", new LoggerArgs(new object[] { ex.ToString() }));
                throw new RestartCallException();
            }
        }

        protected override void BuildWebApiRecordLoggerInfoList(List<object> loglist)
        {
            base.BuildWebApiRecordLoggerInfoList(loglist);
            // Adds the task ids, block size, start position and file name to the request log
            // record.
            loglist.Add("ids:" + string.Join(",", Current.TaskIdList) + ",size:" + BlockSize.ToShowSizeText() + ",postion:" + StartPosition.ToShowSizeText() + ",filename=" + Current.Filename);
        }
    }
}
