/*
 * Uploads a local file either in adaptive blocks or, with TransferEngine 1, as one whole-file
 * item. DoTest checks that the file exists and, when FirstInThis is false, asks the server whether
 * the tasks are still open. It then sends a 128-byte test block, and only that block's success
 * starts the real transfer through StartOrContinue. Between blocks the task sleeps for the
 * interval from GetUploadAwaitItem.GetBlockInterval, and the block size is static, so every upload
 * shares it. When all blocks are done it notifies the server, deletes the local file and only then
 * marks itself Completed.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic;
using GARLEZO.Basic.Output;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services;
using GARLEZO.Renders.Services.Apis;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static GARLEZO.Basic.Services.Extends.ComputerSizeEx;

namespace GARLEZO.Renders.WebItems.Tasks
{

    public class UploadTask : TransferItemBase
    {
        /// <summary>
        /// The key under which TaskGroup is stored in OtherParamters.
        /// </summary>
        private const string TaskGroupText = "TaskGroup";

        /// <summary>
        /// Read only by the constructor, so a change applies to tasks created afterwards.
        /// </summary>
        public static int OneTransferMaxItemCount { get; set; } = 3;

        public string TaskGroup { get; set; }

        public string UserLineTag { get; set; }

        public bool IsRelayLine { get; set; }

        /// <summary>
        /// In this class IsRelayLine is read only by OnTransferCompleted, which then sends a fixed
        /// linktype.
        /// </summary>
        internal void SetRelayLine()
        {
            IsRelayLine = true;
        }

        public int TransferEngine { get; set; }

        public UploadTask()
        {
            MaxThreadCount = OneTransferMaxItemCount;
            Cate = TransferType.Upload;
        }

        public override void Start()
        {
            // Engine 1 sends the whole file as one item, so one thread is enough. This is set
            // before base.Start, so the base uses the reduced count.
            if (this.TransferEngine == 1
                )
            {
                base.MaxThreadCount = 1;
            }
            base.Start();
        }
        static List<decimal> UsedTimeSpanList = new List<decimal>(22);
        /// <summary>
        /// Size in MiB shared by all uploads: 2.5 gives 2,621,440 bytes per block.
        /// AddTimeSpanToList may change it by ref after each item.
        /// </summary>
        static decimal CurrentBlockSize = 2.5M;
        protected override void OnTransferItemToNext(ITransferItem sender, bool succeeded)
        {
            AddTimeSpanToList(ref UsedTimeSpanList, sender, ref CurrentBlockSize, this.DataCenter.GetValueOrDefault(), true);

            var blockInterval = GetUploadAwaitItem.GetBlockInterval();
            if (blockInterval > 0)
            {
                // Blocks the calling thread for that many milliseconds before the base starts the
                // next block; 0 or less means no pause.
                Thread.Sleep(blockInterval);
            }

            base.OnTransferItemToNext(sender, succeeded);
        }

        protected override long GetNextBlockSize()
        {
            if (this.TransferEngine == 1)
            {
                // The whole file is one block, which matches the single UploadCliTask that
                // BuildCurrentTransferItem builds.
                return this.FileSize;
            }
            return (long)(CurrentBlockSize * 1024 * 1024);
        }

        protected override async void DoTest()
        {
            // A missing source file stops the task; it does not mark it Errored.
            if (!File.Exists(Filename))
            {
                Stop();
                return;
            }
            if (this.TransferEngine == 1)
            {
                Log.Fast(Logger.Info, "【上传引擎二】跳过旧上传测试流程", $"任务索引:{CIndexShow()}", $"任务ID:{string.Join(",", TaskIdList)}", "文件:" + Path.GetFileName(Filename));
                this.StartOrContinue();
                return;
            }

            // The server's task states decide whether to go on. The task stops on code 8, on code
            // 0 with no states, or on code 0 with every state 2, 3 or 4; states [2, 4, 1] give
            // endedCount 2 of 3, so the upload continues. Any other code, or an exception, falls
            // through to the test block.
            if (!FirstInThis)
            {
                try
                {
                    var item = new TouchTaskStateItem
                    {
                        SendData = TaskIdList
                    };
                    item.Errored += delegate { };
                    var stateResult = await item.StartAsync();
                    if (stateResult.Code == 0)
                    {
                        if ((stateResult.Data?.Count ?? 0) > 0)
                        {
                            int endedCount = 0;
                            foreach (var taskState in stateResult.Data ?? new List<TouchTaskStateModel>())
                            {
                                if (taskState.Status == 2
                                    || taskState.Status == 3
                                    || taskState.Status == 4
                                    )
                                {
                                    ++endedCount;
                                }
                            }
                            if (endedCount == stateResult.Data.Count)
                            {
                                Log.Fast(Logger.Info, "task no uploading", $"{string.Join(",", TaskIdList)}", $"{JsonConvert.SerializeObject(stateResult.Data)}");
                                this.Stop();
                                return;
                            }
                        }
                        else
                        {
                            Log.Fast(Logger.Info, "task has not in server", $"{string.Join(",", TaskIdList)}");
                            this.Stop();
                            return;
                        }

                    }
                    else if (stateResult.Code == 8)
                    {
                        Log.Fast(Logger.Info, "task has not in server", $"{string.Join(",", TaskIdList)}");
                        this.Stop();
                        return;
                    }
                }
                catch (Exception)
                {

                }
                await Task.Delay(1000);
            }
            else
            {
                await Task.Delay(2000);
            }

            // A 128-byte probe at block 0, offset 0, marked IsTest. Its Complated handler calls
            // StartOrContinue, while an error or timeout leaves the task Errored and nothing more
            // is sent.
            var testItem = new UploadTask2Item
            {
                TransferItemBase = this,
                TransferUID = base.TransferUID,
                BlockIndex = 0,
                DataCenter = this.DataCenter,
                Server = this.Server,
                OffsetPosition = 0L,
                UserLineTag = this.UserLineTag,
                IsTest = true,
                BlockSize = 128,
            };
            testItem.TransferCancel += TransferItem_TransferCancel;
            testItem.TransferErrored += UploadTaskItem_TestErrored;
            testItem.TransferTimeout += UploadTaskItem_TestTimeout;
            testItem.Complated += UploadTaskItem_Complated;
            testItem.Start();
            // TransferTItems is guarded by this instance's lock, which the three test handlers
            // also take when they remove the probe.
            lock (this)
            {
                base.TransferTItems.Add(testItem);
            }

        }

        private void UploadTaskItem_Complated(object sender, ApiEventArgs<ApiResultBasic<long?>> e)
        {
            Log.Fast(Logger.Info, "【上传测试】连接测试成功", $"任务索引:{CIndexShow()}", $"任务ID:{string.Join(",", TaskIdList)}", "文件:" + Path.GetFileName(Filename), $"文件大小:{FileSize.ToShowSizeText()}");
            lock (this)
            {
                base.TransferTItems.Remove(sender as ITransferItem);
            }
            this.StartOrContinue();
        }

        private void UploadTaskItem_TestErrored(object sender, EventArgs e)
        {
            Log.Fast(Logger.Error, "【上传测试】连接测试失败", $"任务索引:{CIndexShow()}", $"任务ID:{string.Join(",", TaskIdList)}", "文件:" + Path.GetFileName(Filename));
            lock (this)
            {
                base.TransferTItems.Remove(sender as ITransferItem);
            }
            base.Status = TransferStatus.Errored;
        }
        private void UploadTaskItem_TestTimeout(object sender, EventArgs e)
        {
            Log.Fast(Logger.Error, "【上传测试】连接测试超时", $"任务索引:{CIndexShow()}", $"任务ID:{string.Join(",", TaskIdList)}", "文件:" + Path.GetFileName(Filename));
            lock (this)
            {
                base.TransferTItems.Remove(sender as ITransferItem);
            }
            base.Status = TransferStatus.Errored;
        }


        protected override ITransferItem BuildCurrentTransferItem()
        {
            if (this.TransferEngine == 1)
            {
                var item = new UploadCliTask
                {
                    UserLineTag = this.UserLineTag
                };
                return item;
            }
            else
            {
                var item = new UploadTask2Item
                {
                    UserLineTag = this.UserLineTag
                };
                return item;
            }
        }

        protected override void DoThisCompleted()
        {
            // Completing is set before the finish notice goes out; Completed is set only once the
            // server has confirmed.
            Status = TransferStatus.Completing;
            var api = new UploadFileFinishedItem
            {
                Ids = TaskIdList,
                DataCenter = this.DataCenter,
                Server = this.Server,
                UploadTimespan = this.UsedTimespan.ToString()
            };
            api.Complated += this.UploadFileFinishedItem_Complated;
            api.Errored += (s, ev) => DoError("上传完成通知失败", "上传出错", "uploadfinish");
            api.Start();
        }

        private void UploadFileFinishedItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            Log.Fast(Logger.Info, "【上传完成】文件上传全部完成", $"任务ID:{string.Join(",", TaskIdList)}", "文件:" + Path.GetFileName(Filename), $"文件大小:{FileSize.ToShowSizeText()}", $"总耗时:{UsedTimespan / 1000.0:F1}秒");
            try
            {
                // The local file is deleted only after the server confirms. A failed delete is
                // only logged, and the task is still marked Completed.
                File.Delete(this.Filename);
                Log.Fast(Logger.Info, "【上传清理】临时文件删除成功", $"任务ID:{string.Join(",", TaskIdList)}", "文件:" + Path.GetFileName(Filename));
            }
            catch (Exception ex)
            {
                Log.Fast(Logger.Error, "【上传清理】临时文件删除失败", $"任务ID:{string.Join(",", TaskIdList)}", "文件:" + Path.GetFileName(Filename), "错误:" + ex.Message);
            }
            Status = TransferStatus.Completed;
        }

        protected override void ConfigToTransfer()
        {
            base.ConfigToTransfer();

            // The first match sets the engine: a saved transferengine that parses as an int;
            // otherwise 0 when CreateTaskService.UserLineTag is set and not "A"; otherwise
            // CreateTaskService.UploadEngine. With no saved value and tag "B", the engine is 0.
            if (TransferConfig.OtherParamters.TryGetValue("transferengine", out var engineText) && int.TryParse(engineText, out var transferEngine))
            {
                this.TransferEngine = transferEngine;
            }
            else if (!string.IsNullOrEmpty(CreateTaskService.UserLineTag) && CreateTaskService.UserLineTag != "A")
            {
                this.TransferEngine = 0;
            }
            else
            {
                this.TransferEngine = CreateTaskService.UploadEngine;
            }

            if (TransferConfig.OtherParamters.TryGetValue(TaskGroupText, out var taskGroup))
            {
                this.TaskGroup = taskGroup;
            }

            // The key is the property name "UserLineTag". When it is absent, the tag falls back to
            // "A".
            if (TransferConfig.OtherParamters.TryGetValue(nameof(this.UserLineTag), out var userLinetag))
            {
                this.UserLineTag = userLinetag;
            }
            else
            {
                this.UserLineTag = "A";
            }


            Log.FastV(Logger.Info, "ConfigToTransfer: otherparamters ", JsonConvert.SerializeObject(TransferConfig.OtherParamters));

        }
        protected override void TransfreToConfig()
        {
            base.TransfreToConfig();

            if (TransferEngine == 0)
            {
                if (this.TransferConfig.Items != null)
                {
                    foreach (var item in this.TransferConfig.Items)
                    {
                        item.OffsetPosition = 0L;
                    }
                }
            }

            // Saving the engine makes a reloaded task keep it, because ConfigToTransfer prefers
            // this value over the current CreateTaskService settings.
            this.TransferConfig.OtherParamters["transferengine"] = this.TransferEngine.ToString();
            this.TransferConfig.OtherParamters[TaskGroupText] = TaskGroup;
            this.TransferConfig.OtherParamters[nameof(this.UserLineTag)] = this.UserLineTag;

            Log.FastV(Logger.Info, "TransfreToConfig: otherparamters ", JsonConvert.SerializeObject(TransferConfig.OtherParamters));

        }


        protected override void OnTransferCompleted()
        {
            // Base handling runs first. The record is skipped under 1000 ms, and method keeps the
            // model default of 1.
            base.OnTransferCompleted();
            if (UsedTimespan < 1000)
            {
                return;
            }
            var item = new AddTransferTimeSpanRecordItem
            {
                SendData = new TransferTimeSpanRecordModel
                {
                    group = TaskGroup,
                    taskids = string.Join(",", TaskIdList),
                    size = FileSize,
                    status = Status == TransferStatus.Completed ? 1 : 2,
                    totaltime = (int)(this.UsedTimespan / 1000),
                    datacenter = this.DataCenter.Value,
                    isp = ApiBasicItemChooseIpEx.LastTransferLineCate.ToString(),
                    linktype = IsRelayLine ? "漯河中转" : "",
                }
            };
            item.Start();
        }

    }

}
