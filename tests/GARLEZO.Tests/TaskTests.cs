using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.TimeSpans;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    [Collection("StandIn")]
    public class TaskTests : IClassFixture<StandInService>
    {
        private readonly StandInService service;

        public TaskTests(StandInService service)
        {
            this.service = service;
        }

        private byte[] Package(long id, out bool finished)
        {
            using (var client = new WebClient())
            {
                var data = JObject.Parse(client.DownloadString(service.Host + "stub/task/package?id=" + id))["data"];
                finished = (bool)data["finished"];
                return Convert.FromBase64String((string)data["content"]);
            }
        }

        private static async Task<ApiResultBasic<List<RenderTaskModel>>> GetTasks(params long[] ids)
        {
            var item = new GetSimpleTaskListItem { SendData = ids.ToList() };
            item.Errored += (s, e) => { };
            return await item.StartAsync();
        }

        private static async Task<RenderTaskModel> GetTask(long id)
        {
            return (await GetTasks(id)).Data.Single();
        }

        private static byte[] RandomBytes(int length)
        {
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            return bytes;
        }

        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garlezo-task-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static async Task<bool> Within(Task<bool> task, int seconds = 60)
        {
            return await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))) == task && task.Result;
        }

        [Fact]
        public async Task TaskListPageHoldsTheTasksOfTheChosenTime()
        {
            var owner = await service.SignIn("tasklist");
            var now = DateTime.Now;
            var ids = service.AddTasks(owner,
                new { name = "old", type = 1, createtime = now.AddDays(-10).GetServerTime() },
                new { name = "a", type = 1, createtime = now.AddDays(-2).GetServerTime() },
                new { name = "b", type = 1, createtime = now.AddDays(-1).GetServerTime() },
                new { name = "c", type = 1, createtime = now.GetServerTime() },
                new { name = "other type", type = 2, createtime = now.GetServerTime() });

            // As the task list asks for its second page of two, newest first, in real time.
            var item = new GetTaskListItem
            {
                SendData = new DatatablesSenderModel
                {
                    Start = 1,
                    Length = 2,
                    Columns = new List<ColumnModel>
                    {
                        new ColumnModel { Data = "id", Search = new SearchModel(""), Orderable = true },
                        new ColumnModel { Data = "name", Search = new SearchModel(""), Orderable = true },
                        new ColumnModel { Data = "type", Search = new SearchModel("1") },
                    },
                    Order = new List<OrderModel> { new OrderModel { Column = 0, dir = OrderType.desc } },
                },
            };
            TimeSpanBuilder.Build(now, 2019, 1)[0].FillPageItem(item, "createtime");
            item.AutoHistory();
            var page = await item.StartAsync();

            Assert.NotNull(page);
            Assert.Equal(3, page.RecordsFiltered);
            Assert.Equal(new[] { "b", "a" }, page.Data.Select(m => m.Name));
            Assert.Equal(new[] { ids[2], ids[1] }, page.Data.Select(m => m.ID));
            Assert.All(page.Data, m => Assert.Equal(owner, m.owner));
        }

        [Fact]
        public async Task TaskGetBringsTheAskedTasksAndCode8ForGoneOnes()
        {
            var owner = await service.SignIn("taskget");
            var created = new DateTime(2024, 6, 10, 12, 0, 0);
            var ids = service.AddTasks(owner,
                new { name = "hall", createtime = created.GetServerTime() },
                new { name = "lobby", createtime = created.GetServerTime() });

            var tasks = await GetTasks(ids[0], ids[1], 1);
            Assert.Equal(new[] { "hall", "lobby" }, tasks.Data.OrderBy(m => m.ID).Select(m => m.Name));
            // The show id: date, owner and the index of the task in its owner's day.
            Assert.Equal("K240610" + RenderTaskModel.ExchargeUserId(owner) + "002", tasks.Data.Single(m => m.ID == ids[1]).ShowId);

            // A task that is not there any more: the download and the upload read code 8 as gone.
            Assert.Equal(8, (await GetTasks(1)).Code);
        }

        [Fact]
        public async Task PauseResumePriorityStopAndDeleteChangeTheTask()
        {
            var owner = await service.SignIn("taskcontrol");
            var ids = service.AddTasks(owner, new { name = "rendering", status = 1 }, new { name = "queued", status = 0 });
            var rendering = await GetTask(ids[0]);

            Assert.Equal(0, (await new PauseTaskItem { SendData = new ResumeModel { Id = rendering.ID } }.StartAsync()).Code);
            Assert.Equal(3, (await GetTask(rendering.ID)).Status);
            Assert.Equal(0, (await new ResumeTaskItem { SendData = new ResumeModel { Id = rendering.ID } }.StartAsync()).Code);
            Assert.Equal(1, (await GetTask(rendering.ID)).Status);

            var priority = new SetTaskPriorityItem { SendData = new SetTaskPriorityModel { ID = rendering.ID, JobID = rendering.jobid, Priority = 5 } };
            Assert.Equal(0, (await priority.StartAsync()).Code);
            Assert.Equal(5, (await GetTask(rendering.ID)).Priority);

            // A rendering task is stopped through its job, a queued one by its id alone.
            Assert.Equal(0, (await new DoStopTaskItem { TaskId = rendering.ID, Id = rendering.ID.ToString(), JobId = rendering.jobid }.StartAsync()).Code);
            Assert.Equal(0, (await new DoStopTaskItem_Ali { TaskId = ids[1], SendData = new IdModel { Id = ids[1] } }.StartAsync()).Code);
            var stopped = await GetTasks(ids[0], ids[1]);
            Assert.All(stopped.Data, m => Assert.True(m.Status == 4 && m.UserStopped));
            Assert.Equal(1, stopped.Data.Single(m => m.ID == rendering.ID).UserForceStop);

            Assert.Equal(0, (await new DelTaskItem { Id = rendering.ID.ToString() }.StartAsync()).Code);
            Assert.Equal(8, (await GetTasks(rendering.ID)).Code);
        }

        [Fact]
        public async Task FrameListHoldsTheFramesOfTheTask()
        {
            var owner = await service.SignIn("taskframes");
            var ids = service.AddTasks(owner, new { name = "hall", status = 1 }, new { name = "lobby", status = 1 });
            service.Stub("stub/task/result", new
            {
                id = ids[0],
                frames = new[]
                {
                    new { frameindex = 1, status = 5, files = new[] { new { name = ids[0] + "/out0001.png", content = Convert.ToBase64String(RandomBytes(100)) } } },
                    new { frameindex = 2, status = 5, files = new[] { new { name = ids[0] + "/out0002.png", content = Convert.ToBase64String(RandomBytes(200)) } } },
                },
            });
            service.Stub("stub/task/result", new { id = ids[1], frames = new[] { new { frameindex = 1, status = 5, files = new object[0] } } });

            // As the task detail window asks for them: this task's frames, last frame first.
            var item = new GetFrameListItem
            {
                TaskId = ids[0],
                SendData = new DatatablesSenderModel
                {
                    Start = 0,
                    Length = 20,
                    Columns = new List<ColumnModel>
                    {
                        new ColumnModel { Data = "rendertaskid", Search = new SearchModel(ids[0].ToString()) },
                        new ColumnModel { Data = "frameindex", Search = new SearchModel(""), Orderable = true },
                    },
                    Order = new List<OrderModel> { new OrderModel { Column = 1, dir = OrderType.desc } },
                },
            };
            var page = await item.StartAsync();

            Assert.Equal(2, page.RecordsFiltered);
            Assert.Equal(new[] { 2, 1 }, page.Data.Select(m => m.FrameIndex));
            Assert.Equal(new[] { ids[0] + "/out0002.png" }, page.Data[0].Files.Select(m => m.Name));
            Assert.Equal(200, page.Data[0].Files[0].Size);
            var task = await GetTask(ids[0]);
            Assert.Equal(2, task.Status);
            Assert.Equal(2, task.RenderOutputFiles.Count);
        }

        [Fact]
        public void PluginTaskNeedsItsNameFilesSoftwareAndFrames()
        {
            PluginAddTaskModel Model(string soft, string frames, Dictionary<string, string> properties = null) => new PluginAddTaskModel
            {
                Name = "hall",
                FileListName = "files.txt",
                SoftName = soft,
                SoftVersion = "2020",
                FrameList = frames,
                Properties = properties,
            };
            string errmsg = "";

            // A file list stands for the scene file.
            Assert.True(Model("3dsmax", "1-10").CheckValid(ref errmsg));
            Assert.False(Model("3dsmax", null).CheckValid(ref errmsg));
            Assert.Equal("\n" + GARLEZO.Basic.Services.Languages.LanguageS.GetConstText("CreateTaskService.TaskModel.FrameList"), errmsg);
            // Maya may take the frames of its layers, when the plugin says so in these exact words.
            Assert.True(Model("Maya", null, new Dictionary<string, string> { ["use_layer_frame_setting"] = "true" }).CheckValid(ref errmsg));
            Assert.False(Model("Maya", null, new Dictionary<string, string> { ["use_layer_frame_setting"] = "True" }).CheckValid(ref errmsg));

            errmsg = "";
            var empty = new PluginAddTaskModel { Type = 1 };
            Assert.False(empty.CheckValid(ref errmsg));
            Assert.Equal(5, errmsg.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public async Task UploadBlockTheServiceFindsDamagedIsSentAgain()
        {
            var owner = await service.SignIn("taskblock");
            var id = service.AddTasks(owner, new { name = "hall" })[0];
            var bytes = RandomBytes(300 * 1024);
            var file = Path.Combine(NewFolder(), "hall.zip");
            File.WriteAllBytes(file, bytes);
            var upload = new UploadTask { Filename = file, FileSize = bytes.Length, TaskIdList = new List<long> { id }, DataCenter = 1 };
            var hashed = TransferItemBase.IsUploadBuildHash;
            TransferItemBase.IsUploadBuildHash = true;
            try
            {
                service.Stub("stub/task/corruptupload", new { count = 1 });
                var block = new UploadTask2Item { TransferItemBase = upload, BlockSize = bytes.Length, DataCenter = 1 };
                var sent = new TaskCompletionSource<bool>();
                block.TransferCompleted += (s, e) => sent.TrySetResult(true);
                block.TransferErrored += (s, e) => sent.TrySetResult(false);
                block.Start();

                Assert.True(await Within(sent.Task));
                Assert.Equal(bytes, Package(id, out _));
            }
            finally
            {
                TransferItemBase.IsUploadBuildHash = hashed;
                TransferItemBase.RemoveThis(upload);
            }
        }
    }
}
