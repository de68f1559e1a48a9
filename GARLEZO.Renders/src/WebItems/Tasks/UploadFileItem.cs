using GARLEZO.Basic.Services.WebApis;
using SolreRa.Shared.Recorder;
using GARLEZO.Renders.WebItems.Profiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using GARLEZO.Basic;
using System.Windows;
using System.CodeDom.Compiler;
using System.Linq;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Renders.Services.Extends;
using System.Windows.Controls;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Renders.Services.App;
using System.Net.Http;
using System.Diagnostics;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class UploadFileItem : TransferItem
    {
        DateTime? TaskCreateTime;
        bool IsNotFirstIn = false;
        public bool IsExprie
        {
            get
            {
                // A null TaskCreateTime makes the difference null, so the task is never treated as
                // expired. The limit is seven days from creation.
                var time = DateTime.Now - TaskCreateTime;
                var limitedTime = TimeSpan.FromDays(7);
                return time == null ? false : (time > limitedTime);
            }
        }
        public List<string> Id { get { return GetParamterObject<List<string>>("id"); } set { SetParamterObject("id", value); } }
        public List<string> ShowIds { get; set; }
        public string Position { get { return GetParamter("position"); } set { SetParamter("position", value); } }
        public string FileName { get { return GetParamter("filename"); } set { SetParamter("filename", value); } }

        public string Path { get; set; }
        public long SendLength { get; private set; }

        public bool IsTaskNoHas { get; set; }
        public static bool TaskZipNotDeleted { get; set; }
        UploadBlockItem uploadBlockItem = new UploadBlockItem();
        public UploadFileItem()
        {
            IsUpload = true;
            Url = "api/v1/quavera/task/upload";
            Method = "POST";
            TaskCreateTime = TaskCreateTime ?? DateTime.Now;// task创建日，任务失效日为task创建日后一周
        }

        public override void DelTask()
        {
            base.DelTask();
            lock (TransferItemList)
            {
                TransferItemList.Remove(this);
            }
            DoComplate(new ApiEventArgs<ApiResultBasic>(new ApiResultBasic()));
            if (File.Exists(GetConfigFileName()))
            {
                File.Delete(GetConfigFileName());
            }
        }
        public UploadFileItem(UploadConfig config) : this()
        {
            IsNotFirstIn = true;
            foreach (var item in config.Paramters)
            {
                QueryParamters[item.Key] = item.Value;
            }
            QueryParamters["id"] = config.TaskId;
            ShowIds = config.TaskId;
            this.FileSize = config.FileSize;
            // A DataCenter of 0 in a saved config is read as 1.
            if (config.DataCenter == 0)
                config.DataCenter = 1;
            this.DataCenter = config.DataCenter;
            TaskCreateTime = config.CreateTime ?? DateTime.Now;
            this.Path = config.Path;
        }
        private static readonly object FileGuidLocker = new object();
        private static int FileGuid = 0;
        public async override void Start()
        {
            if (Id.Count == 0)
            {
                return;
            }
            // IsNotFirstIn is set only for items rebuilt from a saved config. Those ask the server
            // for the task state before uploading again, while fresh items upload at once.
            if (this.IsNotFirstIn)
            {
                if (this.IsExprie)
                {
                    PreStart();
                    StatusChange();
                    return;
                }
                else
                {
                    try
                    {
                        var item = new TouchTaskStateItem { SendData = new List<long>() };
                        item.Errored += (ss, ee) =>
                        {
                        };
                        foreach (var i in Id)
                        {
                            item.SendData.Add(long.Parse(i));
                        }
                        var res = await item.StartAsync();
                        if (res.Code == 0)
                        {
                            var cnt = 0;
                            // Only when no returned task is Finished does the item stay idle
                            // instead of uploading. An empty Data list also counts, because 0
                            // equals 0. If any task is Finished, the item falls through to
                            // base.Start.
                            foreach (var d in res.Data)
                            {
                                if (d.Status != (int)UploadTaskStatus.Finished)
                                {
                                    cnt++;
                                }
                            }
                            if (cnt == res.Data.Count)
                            {
                                PreStart();
                                StatusChange();
                                return;
                            }
                        }
                        else if (res.Code == 8)//"task not exists"
                        {
                            this.IsTaskNoHas = true;
                            PreStart();
                            StatusChange();
                            return;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            this.IsNotFirstIn = true;
            StatusChange();
            base.Start();
        }
        string GetConfigFileName()
        {
            // The config file name is the MD5 of the TaskId's UTF-16 bytes, one file per task
            // under each user's folder.
            var md5 = MD5Hash.Hash(Encoding.Unicode.GetBytes(TaskId), true);
            var app = Application.Current.GetApp();
            if (app != null && app.CurrentUser != null)
            {
                return System.IO.Path.Combine(app.LocalAppData, "UploadTask", app.CurrentUser.Username, md5 + ".json");
            }
            // An empty path is returned when no user is signed in. File.Exists returns false for
            // it, so the deletes here do nothing.
            return "";
        }
        protected override void RemoveTransferConfig()
        {
            base.RemoveTransferConfig();
            var fileName = this.GetConfigFileName();
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
        protected override HttpWebRequest MakeRequest()
        {
            return null;//此Task重新定义了RewriteRequest方法，所以不需要此方法
        }

        bool CannotContinue()
        {
            return this.Id.Count == 0 || this.ShowIds.Count == 0;
        }
        protected async override void RewriteRequest(HttpWebRequest request)
        {
            ApiResultBasic result = null;
            // Each upload gets a distinct FileGuid from a shared counter. The lock keeps
            // concurrent uploads from taking the same value.
            lock (FileGuidLocker)
            {
                uploadBlockItem.FileGuid = FileGuid++ + "";
            }
            Process = 0;
            SolreRa.Logger.Verbose("begin upload ", string.Join(",", this.Id));
            uploadBlockItem.FileName = FileName;
            // Blocks check this to stop when the parent item is paused.
            uploadBlockItem.ParentPaused = () =>
            {
                return this.IsTransfing == false;
            };
            uploadBlockItem.Id = Id;
            uploadBlockItem.DataCenter = this.DataCenter;
            uploadBlockItem.Path = this.Path;
            uploadBlockItem.Position = this.Position;
            // The resume offset comes from the saved "position" parameter; with no saved position
            // the upload starts at byte 0.
            uploadBlockItem.SendLength = long.Parse(Position ?? "0");
            uploadBlockItem.Errored += (s, e) =>
            {
                SolreRa.Logger.Error("upload error: ", $"{ (s as UploadBlockItem).BlockIndex} {e.RawData}");
            };
            uploadBlockItem.FileSize = FileSize = new FileInfo(this.Path).Length;
            // The length is read up to 10 more times while it is still 0, in case the file is
            // still being written when the upload begins.
            for (int i = 0; i < 10; i++)
            {
                if (uploadBlockItem.FileSize != 0)
                    break;
                uploadBlockItem.FileSize = FileSize = new FileInfo(this.Path).Length;
            }
            if (uploadBlockItem.FileSize == 0)
            {
                MsgBoxEx.ShowMsg(this, "上传+文件大小为0，请不要动并联系开发\n" + this.Path);
            }
            uploadBlockItem.Restart += (ss, cx) =>
            {
                if (CannotContinue())
                {
                    uploadBlockItem.StopApiCaller = true;
                    return;
                }

                // The Restart count cx is compared with 10. Past that, the item pauses and shows
                // the error once for each restart beyond the limit.
                if (cx > 10)
                {
                    this.Pause();
                    MsgBoxEx.ShowMsg(this, string.Format(LanguageS.GetConstText("UploadFile.ErrorFormat"), string.Join(",", ShowIds)));
                    SolreRa.Logger.Error($"host:{uploadBlockItem.UsedCurrentHost}   taskid:", this.TaskId);
                }
            };
            uploadBlockItem.ProcessChange = (proc, speed) =>
            {
                Speed = speed;
                ProcessChange(proc);
            };
            var index = 0;
            uploadBlockItem.IsTransfing = true;
            // The first block is a 1024-byte probe; later blocks switch to 4194304 bytes (4 MiB).
            // A 10 MiB file takes the probe plus three blocks (4 MiB, 4 MiB, about 2 MiB).
            uploadBlockItem.BlockSize = 1024;
            uploadBlockItem.BlockIndex = index + "";
            var errorcount = 0;
            var firstBlockSent = false;
            // The probe is retried only while the server answers code 52, at most 10 times. Any
            // other failure leaves the loop at once with firstBlockSent still false.
            do
            {
                uploadBlockItem.InitHash();
                result = await uploadBlockItem.StartAsync();

                // A null result ends the upload without pausing, saving or completing, so the item
                // keeps its current state.
                if (result is null)
                {
                    SolreRa.Logger.Info("UploadBlockIP:{0} dc:{1}", this.UsedCurrentHost, DataCenter);
                    return;
                }

                if (result?.IsSuccess() == true)
                {
                    firstBlockSent = true;
                    break;
                }
                if (CannotContinue())
                {
                    uploadBlockItem.StopApiCaller = true;
                    return;
                }
                errorcount++;
            } while (result.Code == 52 && errorcount < 10);
            // If the probe never succeeded, progress is saved before pausing, so a restart resumes
            // from the stored position rather than from zero.
            if (!firstBlockSent)
            {
                this.SaveTransferConfig();
                Pause();
                DoComplate(null);
                MsgBoxEx.ShowMsg(this, string.Format(LanguageS.GetConstText("UploadFile.ErrorFormat9"), string.Join(",", ShowIds)));
                SolreRa.Logger.Error($"host:{uploadBlockItem.Host}   taskid:", this.TaskId);
                return;
            }
            errorcount = 0;
            this.SaveTransferConfig();
            if (FileSize > uploadBlockItem.BlockSize)
            {
                index++;
                uploadBlockItem.BlockSize = 4194304;
                do
                {
                    uploadBlockItem.IsTransfing = true;
                    uploadBlockItem.BlockIndex = index + "";
                    uploadBlockItem.InitHash();
                    var result1 = await uploadBlockItem.StartAsync();
                    if (result1?.IsSuccess() == true)
                    {
                        // Position is saved after every successful block, so at most one block is
                        // resent after a crash or pause.
                        uploadBlockItem.SendLength = uploadBlockItem.SendLength2;
                        Position = uploadBlockItem.Position = uploadBlockItem.SendLength + "";
                        this.SaveTransferConfig();
                        index++;
                        errorcount = 0;
                    }
                    else
                    {
                        if (CannotContinue())
                        {
                            uploadBlockItem.StopApiCaller = true;
                            return;
                        }
                        errorcount++;
                        // Only the tenth consecutive failure pauses and reports. The counter
                        // resets on each success, so the loop keeps retrying until the pause
                        // clears IsTransfing.
                        if (errorcount == 10)
                        {
                            this.Pause();
                            MsgBoxEx.ShowMsg(this, string.Format(LanguageS.GetConstText("UploadFile.ErrorFormat"), string.Join(",", ShowIds)));
                            SolreRa.Logger.Error($"host:{uploadBlockItem.Host}   taskid:", this.TaskId);
                        }
                    }
                } while (!uploadBlockItem.IsEnd && this.IsTransfing);
            }
            if (!MustDelete)
            {
                this.StatusChange();
            }
            // The local file is deleted only when the sent length equals the file size or
            // MustDelete is set. A paused or failed upload keeps the file for a later resume.
            if (uploadBlockItem.SendLength == FileSize || MustDelete)
            {
                SolreRa.Logger.Verbose("upload complate", this.TaskId);
                DoComplate(null);
                if (TaskZipNotDeleted == false)
                {
                    File.Delete(this.Path);
                }
            }
        }
        protected override void PreStart()
        {
            base.PreStart();
            this.TaskShowFileName = FileName;
            var sb = "";
            // TaskId is the ids joined with commas, e.g. ["12","34"] gives "12,34"; the config
            // file name depends on it.
            foreach (var item in Id)
            {
                sb += "," + item;
            }
            if (sb.Length > 0)
                sb = sb.Substring(1);
            TaskId = sb;
            NewTaskCreated();
        }
        protected override void SaveTransferConfig()
        {
            if (TaskId is null)
            {
                return;
            }
            base.SaveTransferConfig();
            var username = Application.Current?.GetApp()?.CurrentUser?.Username;
            // Without a signed-in user there is nowhere to store progress, so the transfer is
            // stopped instead.
            if (username is null)
            {
                this.IsTransfing = false;
                return;
            }
            var dir = System.IO.Path.Combine(Application.Current.GetApp().LocalAppData, "UploadTask", username);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var type = new UploadConfig { Path = this.Path, Paramters = new Dictionary<string, string>(), DataCenter = this.DataCenter };
            foreach (var item in QueryParamters)
            {
                // Only string parameters are copied. The "id" list is kept separately in TaskId,
                // and the constructor writes it back into QueryParamters.
                if ((item.Value as string) != null)
                {
                    type.Paramters[item.Key] = (item.Value as string);
                }
            }
            type.TaskId = QueryParamters["id"] as List<string>;
            type.FileSize = FileSize;

            type.CreateTime = TaskCreateTime;
            using (StreamWriter sw = new StreamWriter(GetConfigFileName()))
            {
                sw.Write(JsonConvert.SerializeObject(type));
            }
        }
    }
}
