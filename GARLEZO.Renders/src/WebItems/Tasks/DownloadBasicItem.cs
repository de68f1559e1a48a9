using SolreRa.Shared.Recorder;
using GARLEZO.Basic;
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Languages;
using GARLEZO.Renders.Services.Managers;
using GARLEZO.Renders.WindowXaml.WindowDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class DownloadBasicItem : TransferItem
    {
        public string SavePath { get; set; }
        public string FName { get; set; }
        public string SubUserId { get { return GetParamter("subid"); } set { SetParamter("subid", value); } }
        public static object downloadLocker = new object();
        public static List<DownloadBasicItem> WaitingDownloadItemList = new List<DownloadBasicItem>();
        public static List<DownloadBasicItem> DownloadingItemList = new List<DownloadBasicItem>();
        public DownloadBasicItem()
        {
            IsUpload = false;
        }
        /// <summary>
        /// Each path segment is encoded on its own so the '/' separators stay literal. Empty
        /// segments are dropped.
        /// </summary>
        protected void BuildUrl(string name)
        {
            FName = name;
            Url = "api/v1/quavera/task/download";
            foreach (var item in FName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Url += "/" + WebUtility.UrlEncode(item);
            }

            // UrlEncode turns spaces into '+'. A literal '+' has already become %2B, so only
            // encoded spaces are rewritten. For example, "a b/c.jpg" ends as
            // ".../download/a%20b/c.jpg".
            Url = Url.Replace("+", "%20");
        }


        /// <summary>
        /// Two items count as the same download when they share TaskId and FName. Subclasses can
        /// narrow this further.
        /// </summary>
        protected virtual bool CheckHasThis(DownloadBasicItem wait)
        {
            return wait.TaskId == TaskId && wait.FName == FName;
        }
        public override void Start()
        {
            // The lock covers both static lists, so the slot count and the duplicate checks cannot
            // interleave with another Start or DoThisComplate. Monitor locks are re-entrant, so
            // DoThisComplate can call Start on the next waiting item while it already holds this
            // lock.
            lock (downloadLocker)
            {
                if (!DownloadingItemList.Contains(this))
                {
                    // Queue once three downloads are running. Count > 2 lets the third start and
                    // sends the fourth and later items to the waiting list.
                    if (DownloadingItemList.Count > 2)
                    {
                        //添加到待下载队列
                        if (!WaitingDownloadItemList.Contains(this))
                        {
                            // An item of the same type for the same file is already queued. This
                            // one is reported finished with code 10003 and never queued, so a file
                            // is never waiting twice.
                            foreach (var item in WaitingDownloadItemList)
                            {
                                if (item.GetType() == GetType() 
                                    && CheckHasThis(item))
                                {
                                    DoComplate(new ApiEventArgs<ApiResultBasic>(new ApiResultBasic
                                    {
                                        Code = 10003,
                                        Msg = "已在下载队列中",
                                    }));
                                    return;
                                }
                            }
                            NewTaskCreated();
                            JoinThisToWaittingList();
                            WaitingDownloadItemList.Add(this);
                        }
                        else
                        {
                            // The item is already waiting, so only the task-created notification
                            // is raised again. It stays where it is in the queue.
                            NewTaskCreated();
                        }
                        return;
                    }
                    // An identical download is already running, so this call returns without any
                    // event.
                    foreach (var item in DownloadingItemList)
                    {
                        if (item.GetType() == GetType()
                             && CheckHasThis(item)
                             )
                        {
                            return;
                        }
                    }
                    DownloadingItemList.Add(this);
                    // When a queued item gets a slot, it leaves the waiting list here.
                    // DoThisComplate always starts the head item, so this removal is what moves
                    // the queue forward.
                    if(WaitingDownloadItemList.Contains(this))
                    {
                        WaitingDownloadItemList.Remove(this);
                    }
                }
            }
            // The space check runs only for paths whose root begins with a drive letter. Other
            // roots, such as UNC shares, skip it.
            String root = Path.GetPathRoot(SavePath).ToLower();

            if (root[0] >= 'a' && root[0] <= 'z')
            {
                DriveInfo info = new DriveInfo(root);
                // The drive needs more than three times the file size free. For example, a 100 MB
                // file needs more than 300 MB available, or the download fails with code -10.
                if (info.AvailableFreeSpace <= FileSize * 3)
                {
                    DoError(new ApiEventArgs<ApiResultBasic>(new ApiResultBasic
                    {
                        Code = -10,
                        Msg = "下载目录空间不足",
                    }));
                    return;
                }
            }
            var blance = Application.Current.GetApp().GetBlance();
            // long.MinValue from GetBlance makes Start return without an error event. A negative
            // balance fails with code -1.
            if (blance == long.MinValue)
            {
                return;
            }
            if (blance < 0)
            {
                DoError(new ApiEventArgs<ApiResultBasic>(new ApiResultBasic
                {
                    Code = -1,
                    Msg = LanguageS.GetConstText("BalanceLess0CannotDownload"),
                }));
                return;
            }
            IsTransfing = true;
            NewTaskCreated();
            base.Start();
            Logger.Info.LogFastV("begin download url:", FName);


        }

        /// <summary>
        /// This releases the running slot and starts the head of the waiting list. It must run
        /// exactly once per finished, failed or stopped download, or the slot stays taken and the
        /// queue stalls.
        /// </summary>
        protected void DoThisComplate()
        {
            lock (downloadLocker)
            {
                DownloadingItemList.Remove(this);
                if (WaitingDownloadItemList.Count > 0)
                {
                    var tmp = WaitingDownloadItemList[0];
                    if (tmp == null)
                        return;
                    tmp.Start();
                }
            }
        }
    }

    public class DownloadFrameItem : DownloadBasicItem
    {
        private static string tempFile = null;
        
        public const string DownloadingFileExt = ".dl";
        private static string TempFile
        {
            get
            {
                if (tempFile == null)
                {
                    tempFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "downloading.jpg");
                }
                return tempFile;
            }
        }
        public int FrameId { get; set; }
        public string FrameIndex { get; set; }
        public long Position { get; set; }
        public string TaskShowId { get; set; }

        public static event EventHandler DownloadCompleted;

        public DownloadFrameItem(string name)
        {
            BuildUrl(name);
            // Removing the handler before adding it keeps a single subscription, so DoThisComplate
            // is not called twice from this handler.
            Errored -= DownloadFrameItem_Errored;
            Errored += DownloadFrameItem_Errored;
            Exception += DownloadFrameItem_Exception;

            // The request timeout is 100 seconds, given in milliseconds.
            RequestTimeout = 100 * 1000;
        }

        private void DownloadFrameItem_Exception(object sender, ApiExceptionArgs e)
        {

            if (e.Exception is WebException)
            {
                var webEx = e.Exception as WebException;
                // A 404 is turned into an Errored event with code 404. That handler calls
                // DoThisComplate, so returning here avoids releasing the slot twice.
                if (webEx.Response != null && webEx.Response is HttpWebResponse
                    && (webEx.Response as HttpWebResponse).StatusCode== HttpStatusCode.NotFound)
                {
                    DoError(new ApiEventArgs<ApiResultBasic>(new ApiResultBasic
                    {
                        Code = 404,
                    }));
                    return;
                }
            }

            DoThisComplate();
            Logger.Error.Log("downloadFrameItem:",
               
                 new LogBodyModel(true, (sender as DownloadFrameItem).Url),
                 new LogBodyModel(true, HttpUsingTime.ToString()),
                 new LogBodyModel(true, e.Exception.ToString())
                 );
        }

        private void DownloadFrameItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            Logger.Info.LogModelListV(new LogBodyModel("DownloadError:  "),
                new LogBodyModel(true, "TaskId: {0}, FrameIndex: {1}, FName: {2}，ErrorCode:{3}，Msg:{4}", TaskId, FrameIndex, FName, e.ResultData.Code, e.ResultData.Msg));
            DoThisComplate();
        }

        /// <summary>
        /// This returns "" when the path has no separator or ends in one. isframebuf is only ever
        /// set to true, never cleared, so the caller must set its starting value.
        /// </summary>
        public static string getTaskFileName(string path, ref bool isframebuf)
        {
            path = path.Replace("\\", "/");
            int index = path.LastIndexOf("/");
            if (index == -1 || index == path.Length - 1)
            {
                return "";
            }
            string name = path.Substring(index + 1);
            if (name.StartsWith("000_kx_vray_framebuf."))
            {
                name = name.Substring("000_kx_vray_framebuf.".Length);
                isframebuf = true;
            }
            return name;
        }

        protected override void ReadResponse(HttpWebResponse response)
        {
            // A JSON body is a result message from the service rather than file data, so the base
            // class handles it.
            if (response.ContentType.ToLower().StartsWith("application/json"))
            {
                base.ReadResponse(response);
                return;
            }
            Logger.Info.LogFastV("begin download: ", FName);
            ApiEventArgs<ApiResultBasic> args = new ApiEventArgs<ApiResultBasic>(new ApiResultBasic());
            try
            {
                String dir = Path.GetDirectoryName(SavePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (response.StatusCode == HttpStatusCode.OK
                    || response.StatusCode == HttpStatusCode.PartialContent)
                {
                
                    // A placeholder image is copied over SavePath first, so the target file exists
                    // while the real data goes to the ".dl" file.
                    File.Copy(TempFile, SavePath, true);

                    // When no size is known beforehand, the Content-Length header is used.
                    // Progress below is bytes read divided by this size.
                    if (FileSize == 0)
                    {
                        FileSize = response.ContentLength;
                    }

                    using (BinaryReader br = new BinaryReader(response.GetResponseStream()))
                    {
                        byte[] bytes = new byte[4096];
                        long tr = 0;
                        long lastTR = tr;
                        using (FileStream bwFS = File.OpenWrite(SavePath + DownloadingFileExt))
                        {
                            using (BinaryWriter bw = new BinaryWriter(bwFS))
                            {
                                try
                                {

                                    DateTime procssLastTime = DateTime.Now;
                                    TimeSpan delayTS = TimeSpan.FromMilliseconds(500);
                                    while (IsTransfing)
                                    {
                                        var count = br.Read(bytes, 0, 4096);
                                        if (count == 0)
                                        {
                                            break;
                                        }
                                        bw.Write(bytes, 0, count);

                                        tr += count;
                                        // Speed and progress are updated at most every 500 ms.
                                        // Speed is in bytes per second: for example, 600000 bytes
                                        // in 600 ms gives 1000000.
                                        if (DateTime.Now - procssLastTime > delayTS)
                                        {
                                            var deltime = DateTime.Now - procssLastTime;
                                            Speed = (tr - lastTR) / deltime.TotalMilliseconds * 1000d;
                                            procssLastTime = DateTime.Now;
                                            ProcessChange((double)tr / FileSize);
                                            lastTR = tr;
                                        }

                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Error.LogFastV("downloaderror: exexe ", e.ToString());
                                    // Read and write failures are rethrown as RestartCallException
                                    // so the caller can retry the request.
                                    throw new RestartCallException();
                                }
                                // The transfer was stopped. The byte count is kept in Position,
                                // the ".dl" file is left in place, and the slot is released with
                                // no completion event.
                                if (!IsTransfing)
                                {
                                    Position = tr;
                                    StatusChange();
                                    DoThisComplate();
                                    return;
                                }
                            }
                        };
                    }
                    // There are two attempts to swap the ".dl" file in. If the placeholder cannot
                    // be deleted, it is renamed aside with ".del.err" before the move.
                    for (int i = 0; i < 2; i++)
                    {
                        try
                        {
                            try
                            {
                                File.Delete(SavePath);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                MsgBoxEx.ShowMsg(this, "删除无权限，安全软件设置安全目录");
                                LocalStorage.AddNotify(new NotifyModel
                                {
                                    AddTime = DateTime.Now.GetServerTime(),
                                    Content = "下载失败，请检查安全软件设置,删除无权限",
                                    Type = 2
                                });
                                DoError(new ApiEventArgs<ApiResultBasic>(new ApiResultBasic { Code = -1, Msg = "下载改文件错误" }));
                                
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    File.Move(SavePath, SavePath + ".del.err");
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    MsgBoxEx.ShowMsg(this, "改名无权限，安全软件设置安全目录");
                                    LocalStorage.AddNotify(new NotifyModel
                                    {
                                        AddTime = DateTime.Now.GetServerTime(),
                                        Content = "下载失败，请检查安全软件设置",
                                        Type = 2
                                    });
                                    DoError(new ApiEventArgs<ApiResultBasic>(new ApiResultBasic { Code = -1, Msg = "下载改文件错误" }));

                                }
                                catch (Exception eo)
                                {

                                    Logger.Error.Log("move:", new LoggerArgs(eo.ToString()));
                                }
                            }
                            File.Move(SavePath + DownloadingFileExt, SavePath);
                            break;
                        }
                        catch (Exception e)
                        {
                            Logger.Error.Log("m2", new LoggerArgs(e.ToString()));
                        }
                    }
                    // Completion is reported even if both swap attempts failed. The failures are
                    // only logged.
                    DoComplate(args);

                    DownloadCompleted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    args.ResultData.Code = 9999;
                    DoError(args);


                }
            }
            catch (Exception e)
            {

                Logger.Error.Log("downloaderror ex:", new LoggerArgs(e.ToString()));
                throw new RestartCallException();
            }
            // This is reached after completion or after a non-OK status. The stopped path returned
            // earlier and released the slot itself.
            DoThisComplate();
        }

        public void NewTask()
        {
            NewTaskCreated();
        }

        protected override bool CheckHasThis(DownloadBasicItem wait)
        {
            // Frames of one task share a name pattern, so FrameId also has to match for two items
            // to be the same download.
            return base.CheckHasThis(wait) && (wait as DownloadFrameItem).FrameId == FrameId;
        }
    }

    public class DownloadZipItem : DownloadBasicItem
    {
        public static List<DownloadZipItem> ZipItems = new List<DownloadZipItem>();
        /// <summary>
        /// This flag stops a second balance message from opening while one is still showing, since
        /// the message box can let further events run before it returns.
        /// </summary>
        private static bool isShowNoMoney = false;
        public string CGuid { get; set; }
        public string ZipId { get; set; }
        public DownloadZipItem(string name, string username, long userid, string id,string taskId)
        {
            TaskId = taskId;
            ZipId = id;
            CGuid = Guid.NewGuid().ToString();
            // Every zip item is kept in the static list from the moment it is constructed.
            ZipItems.Add(this);
            BuildUrl(name);
            QueryParamters["userid"] = userid.ToString();
            QueryParamters["username"] = username;
            Errored -= DownloadFrameItem_Errored;
            Errored += DownloadFrameItem_Errored;
        }

        private void DownloadFrameItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // Code -1 is what Start reports for a negative balance. Codes 2 and 404 both mean the
            // file is gone on the server.
            if (e.ResultData.Code == -1)
            {
                if (!isShowNoMoney)
                {
                    isShowNoMoney = true;
                    MsgBoxEx.ShowMsg(this, e.ResultData.Msg);
                    isShowNoMoney = false;
                }
            }
            else if (e.ResultData.Code == 2)
            {
                MsgBoxEx.ShowMsg(this, "文件已不存在");
            }
            else if (e.ResultData.Code == 404)
            {
                MsgBoxEx.ShowMsg(this, "文件已不存在");
            }
            else
            {
                Logger.Error.LogModelListV(
                    new LogBodyModel("下载文件失败:"),
                    new LogBodyModel(true, Url+"\n"+e.RawData
                    ));
                MsgBoxEx.ShowMsg(this, e.ResultData.GetErrorMsg());
            }
 

            DoThisComplate();
        }


        protected override void RewriteRequest(HttpWebRequest request)
        {
            base.RewriteRequest(request);

        }

        protected override void ReadResponse(HttpWebResponse response)
        {
            ApiResultBasic result = null;
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(SavePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
                }
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.PartialContent)
                {
                    // Unlike frames, a JSON reply is checked here only after an OK or partial
                    // status.
                    if (response.ContentType.ToLower().Contains("application/json"))
                    {
                        base.ReadResponse(response);
                        return;
                    }
                    var len = response.ContentLength;
                    bool isok = false;
                    using (BinaryReader br = new BinaryReader(response.GetResponseStream()))
                    {
                        byte[] bytes = new byte[4096];
                        long tr = 0;
                        long lastTR = tr;
                        // Zip data is written straight to SavePath, with no temporary file or
                        // swap.
                        using (BinaryWriter bw = new BinaryWriter(File.OpenWrite(SavePath)))
                        {
                            DateTime procssLastTime = DateTime.Now;
                            TimeSpan delayTS = TimeSpan.FromMilliseconds(500);
                            while (IsTransfing)
                            {
                                var count = br.Read(bytes, 0, 4096);
                                if (count == 0)
                                {
                                    // Success is reported only when the stream ends. A stop
                                    // through IsTransfing leaves isok false, so no completion
                                    // event is raised.
                                    isok = true;
                                    break;
                                }
                                bw.Write(bytes, 0, count);

                                tr += count;
                                if (DateTime.Now - procssLastTime > delayTS)
                                {
                                    var deltime = DateTime.Now - procssLastTime;
                                    Speed = (tr - lastTR) / deltime.TotalMilliseconds * 1000d;
                                    procssLastTime = DateTime.Now;
                                    ProcessChange((double)tr / len);
                                    lastTR = tr;
                                    // This short pause runs after each progress update.
                                    Thread.Sleep(20);
                                }

                            }
                        }
                    }
                    if (isok)
                    {
                        result = new ApiResultBasic { Code = 0, Msg = "成功" };
                        DoComplate(new ApiEventArgs<ApiResultBasic>(result));
                    }
                }
                else
                {
                    result = new ApiResultBasic { Code = 9999 };
                    DoError(new ApiEventArgs<ApiResultBasic>(result));
                }
            }
            catch (Exception)
            {
                // Any failure, including directory creation, is rethrown as RestartCallException
                // so the request can be retried.
                throw new RestartCallException();
            }
            DoThisComplate();
        }
    }
}
