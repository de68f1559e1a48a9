/*
 * Starts a paid download of a task's source files as a zip and tracks each request in four static
 * sets, keyed by "DZIP" plus the task id or by the chosen local path. Do rejects tasks older than
 * 14 days and tasks already finished or in progress, asks the user to confirm the fee, and asks
 * where to save. It then either downloads straight away through DoDownloadZipImpl, or first asks
 * the server to repack the files through DoReDissTransfer, whose completion handler passes the new
 * path and size on to DoDownloadZipImpl. Every failure path removes the request from the
 * in-progress sets so it can be retried. DownloadSetZippingChanged is raised with the task id
 * after every change to DownloadSetZipping.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARLEZO.Client.Services
{
    public  class DownloadZipService
    {
        /// <summary>
        /// Zip ids whose download succeeded; entries are only added, so the same task cannot be
        /// downloaded again while the process runs.
        /// </summary>
        static HashSet<string> DownloadedSet = new HashSet<string>();
        /// <summary>
        /// Zip ids from the moment the user picks a save path until the download succeeds or fails,
        /// or the repack errors or times out for good, including the repack phase.
        /// </summary>
        static HashSet<string> DownloadingSet = new HashSet<string>();
        /// <summary>
        /// Zip ids whose server repack request is still outstanding; cleared on repack completion,
        /// error or final timeout.
        /// </summary>
        public static HashSet< string> DownloadSetZipping= new HashSet<string>();
        /// <summary>
        /// Full local paths currently being written, so two downloads never target the same file at
        /// once.
        /// </summary>
        static HashSet< string> DownloadingZipFileSet = new HashSet<string>();



        public static EventHandler<long> DownloadSetZippingChanged;
        /// <summary>
        /// createTime is converted with DateTimeEx.GetDateTime, and taskname plus camara form the
        /// default file name. When dissTransfer is true, the server repacks the files before the
        /// download starts.
        /// </summary>
        public static void Do(long id ,long createTime,string ownername, long owner, string path,int dc, long filesize, string taskname = null, string camara = null, string subid = null, int server=0,string showId=null,bool dissTransfer=false)
        {
            Logger.Info.LogFormat("下载源文件zip包：任务id:{0}, {1}区, 路径:{2}", new LoggerArgs(new object[] { id, dc, path }));
            // Proceeds only when the task is at most 14 days old; a task created 15 days ago falls
            // to the else branch and only gets a message.
            if (!(DateTime.Now - DateTimeEx.GetDateTime(createTime) > TimeSpan.FromDays(14)))
            {
                // For id 123 this gives "DZIP123", which is the key shared by DownloadedSet,
                // DownloadingSet and DownloadSetZipping.
                var zipId = "DZIP" + id;//下载完成或正在下载中使用
                if (DownloadedSet.Contains(zipId))
                {
                    MsgBoxEx.ShowMsg(null, LanguageS.GetConstText("DownloadZip.DownloadLimitToStartup"));
                }
                else if (DownloadingSet.Contains(zipId))
                {
                    MsgBoxEx.ShowMsg(null,LanguageS.GetConstText("DownloadZip.TaskDownloing"));

                }
                else
                {

                    // The confirmation text says each download deducts one render fee after it
                    // completes and nothing if it doesn't; the save dialog opens only when the
                    // user chooses OK.
                    MsgBoxEx.ShowMsg(null, "源文件下载功能每次扣除1渲染费，下载完成后自动扣费，未完成不收费", "", new List<MsgHandler>() {
                        new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), () => {
                var d = new Microsoft.Win32.SaveFileDialog();
                d.Filter = "压缩文件|*.zip";
                d.DefaultExt = "*.zip";
                // If both taskname and camara are null, this concatenation yields an empty default
                // name.
                d.FileName = taskname + camara;
                if (d.ShowDialog() == true)
                {
                    if (DownloadingZipFileSet.Contains(d.FileName))
                    {
                                MsgBoxEx.ShowMsg(null, "同名文件正在下载中");
                    }
                    else
                    {
                        // Both entries are added before any request starts, so a second click on
                        // the same task or path is refused while this one runs.
                        DownloadingZipFileSet.Add(d.FileName);
                        DownloadingSet.Add(zipId);

                        var info = new DownloadZipFileInfo(id, ownername, owner, path, dc, filesize, taskname, subid, server, showId, zipId, d.FileName);
                                if (dissTransfer)
                                {
                                    // The task is marked as zipping and listeners are told before
                                    // the repack request is sent.
                                    DownloadSetZipping.Add(zipId);
                                    DownloadSetZippingChanged?.Invoke(null, id);
                                    DoReDissTransfer(info);
                                }
                                else
                                {
                                    DoDownloadZipImpl(info);

                                }
                    }
                }
                            }),
                        new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"),null)

                    });

                }
            }
            else {
                              MsgBoxEx.ShowMsg(null, LanguageS.GetConstText("DownloadZip.DownloadLimitToDay20"));
                                
            }
                      
        }

        private static void DoReDissTransfer(DownloadZipFileInfo info)
        {
            // Tag carries the request info so the event handlers can recover it from the sender.
            var t = new PackReTransferTaskSourceItem() { DataCenter = info.Dc, Tag = info };
            t.Complated += PackReTransferTaskSourceItem_Complated;
            t.Errored += PackReTransferTaskSourceItem_Errored;
            t.Timeout += PackReTransferTaskSourceItem_Timeout;
            t.RequestTimeout = 300 * 1000;
            t.SendData = new PackTaskIdModel() { taskid = info.Id };
            t.Start();
        }

        private static void PackReTransferTaskSourceItem_Timeout(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var ss = sender as PackReTransferTaskSourceItem;

            // TimeoutCount increases on every timeout: the first five set e.Cancel, and the sixth
            // clears all three sets, notifies listeners and reports that consolidating the files
            // timed out.
            ss.TimeoutCount++;
            if (ss.TimeoutCount > 5)
            {
                var info = ss.Tag as DownloadZipFileInfo;
                DownloadingZipFileSet.Remove(info.FileName);
                    DownloadingSet.Remove(info.ZipId);
                    DownloadSetZipping.Remove(info.ZipId);
                    DownloadSetZippingChanged?.Invoke(null, info.Id);
                MsgBoxEx.ShowMsg(null, info.ShowId+ "整合文件超时");
            }
            else
            {
                e.Cancel = true;
            }

        }

        private static void PackReTransferTaskSourceItem_Errored(object sender, GARLEZO.Basic.Services.WebApis.ApiEventArgs<GARLEZO.Basic.Services.WebApis.ApiResultBasic<PackResultModel>> e)
        {
            var ss = sender as PackReTransferTaskSourceItem;

            var info = ss.Tag as DownloadZipFileInfo;
            // State is cleared before the message is chosen, so the user can retry even when the
            // code shows no text.
            DownloadingSet.Remove(info.ZipId);
            DownloadingZipFileSet.Remove(info.FileName);
            DownloadSetZipping.Remove(info.ZipId);
            DownloadSetZippingChanged?.Invoke(null, info.Id);
            string msgInfo = "";
            // Codes not listed here leave msgInfo empty, and then no message is shown.
            switch (e.ResultData.Code)
            {

                case GARLEZO.Basic.Services.WebApis.Codes.BillError:
                    msgInfo = "任务信息错误";
                    break;
                case GARLEZO.Basic.Services.WebApis.Codes.RequireParameter:
                    msgInfo = "参数错误";
                    break;
                case GARLEZO.Basic.Services.WebApis.Codes.ConvertMp4Error:
                case GARLEZO.Basic.Services.WebApis.Codes.PackFailed:
                    msgInfo = "源文件下载失败，当前下载不扣费，如需此文件请联系客服处理。";
                    break;
                case GARLEZO.Basic.Services.WebApis.Codes.Expired:
                    msgInfo = "任务过期，源文件已删除。";
                    break;
                case GARLEZO.Basic.Services.WebApis.Codes.FileCacheInUsing:
                    msgInfo = "当前文件占用中，请稍后再试或联系客服处理。";
                    break;

            }
            if (!string.IsNullOrEmpty(msgInfo))
            {
                MsgBoxEx.ShowMsg(null, msgInfo);

            }



        }

        private static void PackReTransferTaskSourceItem_Complated(object sender, GARLEZO.Basic.Services.WebApis.ApiEventArgs<GARLEZO.Basic.Services.WebApis.ApiResultBasic<PackResultModel>> e)
        {
            var ss = sender as PackReTransferTaskSourceItem;

            var info = ss.Tag as DownloadZipFileInfo;
            // The path and size returned by the server replace the values the caller passed before
            // the download starts.
            info.Path = e.ResultData.Data.file_path;
            info.FileSize = e.ResultData.Data.file_size;
            // DownloadingSet keeps the id because the download phase follows at once.
            DownloadSetZipping.Remove(info.ZipId);
            DownloadSetZippingChanged?.Invoke(null, info.Id);
            DoDownloadZipImpl(info);




        }

        /// <summary>
        /// Builds a DownloadZip transfer for a single task and watches its status; only Success and
        /// Failed are handled.
        /// </summary>
        static void DoDownloadZipImpl(DownloadZipFileInfo info)
        {
            var t = new DownloadZip()
            {
                Server = info.Server,
                TaskShow = info.TaskName,
                ZipId = info.ZipId,
                ServerFilename = info.Path,
                TaskName = info.TaskName,
                ShowIdList = new List<string>() { info.ShowId },
                TaskIdList = new List<long>() { info.Id },
                Username = info.OwnerName,
                FileSize = info.FileSize,
                UserId = info.Owner,
                SubuserId = info.SubId,
                DataCenter = info.Dc,
                Filename = info.FileName
            };
            t.StatusChanged += (ss, ee) =>
            {
                var m = ss as DownloadZip;
                if (m.Status == TransferStatus.Success)
                {
                    // On success the id moves from downloading to downloaded, and only then is the
                    // fee charged through DownloadPayItem for the first (and only) task id.
                    DownloadingSet.Remove(m.ZipId);
                    DownloadingZipFileSet.Remove(m.Filename);
                    DownloadedSet.Add(m.ZipId);
                     MsgBoxEx.ShowMsg(m, "下载完成");
                    //计费源文件下载功能
                    new DownloadPayItem() { SendData = new DownloadPayModel() { TaskId = m.TaskIdList.First()  } }.Start();
                }
                else if (m.Status == TransferStatus.Failed)
                {
                    // On failure both entries are released so the same task or path can be
                    // retried, and no charge request is sent.
                    DownloadingSet.Remove(m.ZipId);
                    DownloadingZipFileSet.Remove(m.Filename);
                    MsgBoxEx.ShowMsg(m, "下载失败");

                }
            };
            t.Start();

        }




    }


}


namespace GARLEZO.Client.Services
{
    public class DownloadZipFileInfo
    {
        public long Id { get; set; }
        public string OwnerName { get; set; }
        public long Owner { get; set; }
        public string Path { get; set; }
        public int Dc { get; set; }
        public long FileSize { get; set; }
        public string TaskName { get; set; }
        public string SubId { get; set; }
        public int Server { get; set; }
        public string ShowId { get; set; }
        public string ZipId { get; set; }
        public string FileName { get; set; }

        public DownloadZipFileInfo(long id, string ownerName, long owner, string path, int dc, long fileSize, string taskName, string subId, int server, string showId, string zipId, string fileName)
        {
            Id = id;
            OwnerName = ownerName;
            Owner = owner;
            Path = path;
            Dc = dc;
            FileSize = fileSize;
            TaskName = taskName;
            SubId = subId;
            Server = server;
            ShowId = showId;
            ZipId = zipId;
            FileName = fileName;
        }
    }

}
