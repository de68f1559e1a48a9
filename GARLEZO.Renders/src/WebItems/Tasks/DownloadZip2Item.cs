/*
 * Downloads one byte range of a zip file with a ranged GET and writes it straight into the target
 * file at its start position, computing a CRC32 of the bytes. The UserId and Username setters copy
 * their values into the query parameters, SubUserId is kept as the subid parameter, and
 * RewriteRequest sets the range from StartPosition and BlockSize. Every exception from the call or
 * the read becomes RestartCallException. Error results are sorted by code in the Errored handler,
 * which always ends by raising TransferErrored.
 */
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.Tasks.Changed;
using GARLEZO.Renders.WebItems.Tasks.Urls.Interfaces;
using Newtonsoft.Json;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class DownloadZip2Item : TransferItem2<object>, ITransferItem,ICanServerItem
    {
        public event EventHandler TransferCompleted;
        public event EventHandler TransferErrored;
        public event EventHandler TransferTimeout;
        public string SubUserId
        {
            get => GetParamter("subid");
            set => SetParamter("subid", value);
        }
        public string ZipId { get; set; }

        /// <summary>
        /// Backing field; the setter below keeps the userid query parameter in step with it.
        /// </summary>
        private long _userId;
        public long UserId
        {
            get => _userId;
            set
            {
                _userId = value;
                QueryParamters["userid"] = value.ToString();
            }
        }
        private string _username;
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                QueryParamters["username"] = value;
            }
        }

        public string RangeKey { get; set; }
        public string HashValue { get; set; }

        TimeSpan ITransferItem.HttpUsingTime => HttpUsingTime;
        int? ITransferItem.DataCenter { get => DataCenter; set => DataCenter = value; }
        /// <summary>
        /// Casts the base transfer object on every use, so it must be a DownloadZip.
        /// </summary>
        DownloadZip Current => (DownloadZip)TransferItemBase;

        public DownloadZip2Item() : base()
        {
            // Runs in the constructor while UserId is still 0 and Username null; values set later
            // are copied into the query by the property setters.
            QueryParamters["userid"] = UserId.ToString();
            QueryParamters["username"] = Username;
            Exception += DownloadZip2Item_Exception;
            Errored -= DownloadZipItem_Errored;
            Errored += DownloadZipItem_Errored;
            UsedTimeoutZoom = false;
            RequestTimeout = TimeoutMaxMS;
        }
        private void DownloadZip2Item_Exception(object sender, ApiExceptionArgs e)
        { 
            // There is no 404 or timeout branch here and no retry limit in this class: every call
            // exception is thrown again as RestartCallException.
            throw new RestartCallException();
        }
        /// <summary>
        /// Shared by all instances and true only while a code -1 message is on screen. Another -1
        /// error arriving during that time shows nothing.
        /// </summary>
        static bool isShowNoMoney = false;

        private void DownloadZipItem_Errored(object sender, ApiEventArgs<ApiResultBasic<object>> e)
        {
            if (e.ResultData.Code == -1)
            {
                if (!isShowNoMoney)
                {
                    isShowNoMoney = true;
                    this.ShowMsg(e.ResultData.Msg);
                    isShowNoMoney = false;
                }
            }
            else if(e.ResultData.Code==2 || e.ResultData.Code == 404)
            {
                // Codes 2 and 404 only set a message saying the file no longer exists; nothing is
                // logged or shown.
                ErrorMsg = "文件已不存在";
              
            }
            else
            {
                // Any other code is logged with the URL and the raw response, then shown to the
                // user.
                Logger.Error.LogModelListV(new List<LogBodyModel>()
                {
                    new LogBodyModel("下载文件失败:"),
                    new LogBodyModel(true,Url+"\n"+e.RawData),
                });
                this.ShowMsg(e.ResultData.GetErrorMsg());
            }
            TransferErrored?.Invoke(this, EventArgs.Empty);
        }

        protected override void RewriteRequest(HttpWebRequest request)
        {
            base.RewriteRequest(request);
            //设置Request的Range范围
            request.AddRange(StartPosition, BlockSize + StartPosition - 1);
            // For StartPosition 0 and BlockSize 1048576 this records bytes=0-1048575, matching the
            // inclusive range added above.
            RangeKey = string.Format("bytes={0}-{1}", StartPosition, BlockSize + StartPosition - 1);
        }

        /// <summary>
        /// 通过地址返回请求对象
        /// </summary>
        protected override void ReadResponse(HttpWebResponse response)
        {
            ApiResultBasic<object> aresult = null;
            // This line is outside the try block, so DataCenter must have a value here.
            var speed = TransferProcessService.GetTransferSpeed(DataCenter.Value);

            try
            {
                OffsetPosition = 0;
                string FilePath = Path.GetDirectoryName(Current.Filename);
                if (!System.IO.Directory.Exists(FilePath))
                {
                    System.IO.Directory.CreateDirectory(FilePath);
                }                
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.PartialContent)
                {
                    // The JSON check comes after the status check and matches the type anywhere in
                    // the header. A JSON body with a status other than 200 or 206 therefore gets
                    // code 9999.
                    if (response.ContentType.ToLower().Contains("application/json"))
                    {
                        base.ReadResponse(response);
                        return;
                    }
                    var Complated = false;
                    using (BinaryReader br = new BinaryReader(response.GetResponseStream()))
                    {
                        // Reads in 4096-byte chunks with no throttling and writes into the target
                        // file itself, not a side file.
                        var wrote = new byte[4096];
                        using (FileStream fileStream = new FileStream(Current.Filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            ///文件指定位置
                            fileStream.Position = OffsetPosition + StartPosition;
                            Stopwatch stopWatch = new Stopwatch();
                            CRC32Hash oCrc32 = new CRC32Hash();
                            oCrc32.InitCrc32();
                            
                            // The loop stops at the end of the stream, which marks the block
                            // complete. It also stops on a pause, which leaves Complated false and
                            // keeps OffsetPosition at the bytes written so far.
                            while (!IsPaused)
                            {
                                stopWatch.Restart();
                                int c = br.Read(wrote, 0, wrote.Length);
                                /// 检查是否抵达末尾
                                if (c == 0)
                                {
                                    Complated = true;
                                    break;
                                }                                
                                fileStream.Write(wrote, 0, c);
                                oCrc32.AppendBuffer(wrote, c);
                                OffsetPosition += c;
                                OnProcessChanged();
                            }
                            var hashStr = oCrc32.CalcCrcValue().ToString("x8");
                            // Only exactly BlockSize bytes give a plain hash. Any other count,
                            // including a paused block, gets the errhash- prefix.
                            if (OffsetPosition == BlockSize)
                            {
                                HashValue = hashStr;
                            }
                            else
                            {
                                HashValue = "errhash-"+hashStr;
                            }
                        }
                    }
                    // Only a stream read to its end is reported to the base, as success with code
                    // 0.
                    if (Complated)
                    {
                        aresult = new ApiResultBasic<object>()
                        {
                            Code = 0,
                            Msg = "成功"
                        };
                        DoComplate(new ApiEventArgs<ApiResultBasic<object>>(aresult));
                    }
                }
                else
                {
                    aresult = new ApiResultBasic<object>()
                    {
                        Code = 9999
                    };
                    DoError(new ApiEventArgs<ApiResultBasic<object>>(aresult));
                }
            }
            catch (Exception ex)
            {
                ///这么写，是为了异常时，方便断点查看数据
                Logger.Error.LogRaw(ex.ToString());
                // Every failure, including directory creation and file IO, is logged raw and
                // thrown again as RestartCallException.
                throw new RestartCallException();
            }
            // Reached whenever the try block ends without returning or throwing. So
            // TransferCompleted also follows a paused read and the 9999 error path; the JSON path
            // returns before it.
            TransferCompleted?.Invoke(this, EventArgs.Empty);
        }          
    }
}
