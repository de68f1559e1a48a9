using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Picture.Lib.Models;
using GARLEZO.Picture.Lib.Services;
using GARLEZO.Pictures.Views.UCs;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Models.TimeSpans;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.TimeSpans;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The picture client's jobs beneath its screens. TaskListUC, CloneTaskWnd and
    /// VersionConfigsUC are WPF controls and DownloadMgr's path and download methods name
    /// Application or Window: these tests go through the parts beneath them, as they call them.
    /// </summary>
    [Collection("StandIn")]
    public class PictureTests : IClassFixture<StandInService>
    {
        /// <summary>
        /// The task row of the picture client's list (internal to GARLEZO.Pictures).
        /// </summary>
        private static readonly Type TaskVMType = typeof(PictureDownloadedConfigModel).Assembly.GetType("GARLEZO.Pictures.Views.UCs.TaskVM", true);

        private readonly StandInService service;

        public PictureTests(StandInService service)
        {
            this.service = service;
        }

        private void Results(long id, params string[] files)
        {
            service.Stub("stub/task/result", new
            {
                id,
                frames = new[] { new { frameindex = 1, status = 5, files = files.Select(m => new { name = m, content = Convert.ToBase64String(new byte[300]) }) } },
            });
        }

        private static async Task<ApiResultBasic<List<RenderTaskModel>>> GetTasks(params long[] ids)
        {
            var item = new GetSimpleTaskListItem { SendData = ids.ToList() };
            item.Errored += (s, e) => { };
            return await item.StartAsync();
        }

        /// <summary>
        /// The first page of the user's tasks as TaskListUC.RefreshTaskList asks for it (real time).
        /// </summary>
        private static async Task<List<RenderTaskModel>> ListPage()
        {
            var item = new GetTaskListItem
            {
                SendData = new DatatablesSenderModel
                {
                    Start = 0,
                    Length = 20,
                    Columns = new List<ColumnModel>
                    {
                        new ColumnModel { Data = "id", Search = new SearchModel(""), Orderable = true, Searchable = false },
                        new ColumnModel { Data = "name", Search = new SearchModel(""), Orderable = true, Searchable = false },
                        new ColumnModel { Data = "type", Search = new SearchModel("1"), Orderable = false, Searchable = false },
                    },
                    Order = new List<OrderModel> { new OrderModel { Column = 0, dir = OrderType.desc } },
                },
            };
            new SelectorItemModel { IsRealTime = true, UrlSub = "" }.FillPageItem(item, "createtime");
            item.AutoHistory();
            return (await item.StartAsync()).Data;
        }

        /// <summary>
        /// A task row with the values the list gives it.
        /// </summary>
        private static TaskVMBasic TaskVM(params (string Name, object Value)[] values)
        {
            var vm = (TaskVMBasic)Activator.CreateInstance(TaskVMType, true);
            foreach (var value in values)
            {
                TaskVMType.GetProperty(value.Name).SetValue(vm, value.Value);
            }
            return vm;
        }

        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garlezo-picture-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public async Task TaskListRowFindsItsDownloadRecordBesideTheResults()
        {
            var owner = await service.SignIn("picturelist");
            var id = service.AddTasks(owner, new { name = "hall", type = 1 })[0];
            Results(id, id + "/frames/hall.png");
            // A finished download marks the task downloaded (ToDownloadCallback).
            Assert.Equal(0, (await new SetTaskDownloadedItem { SendData = new List<long> { id } }.StartAsync()).Code);

            var row = (await ListPage()).Single(m => m.ID == id);
            Assert.Equal(2, row.Status);
            Assert.Equal(1, row.Downloaded);
            var vm = TaskVM(("ShowId", row.ShowId), ("IsDownloaded", row.Downloaded != 0));

            // The record the download wrote: "<ShowId>.db" in the download folder, read back on refresh.
            var dir = NewFolder();
            var saved = Path.Combine(dir, "hall.png");
            var db = (string)TaskVMType.GetMethod("GetDownloadDbConfig").Invoke(vm, new object[] { dir });
            Assert.Equal(Path.Combine(dir, row.ShowId + ".db"), db);
            File.WriteAllText(db, JsonConvert.SerializeObject(new PictureDownloadedConfigModel { NotInClientOpenned = true, FileList = new List<string> { saved } }));
            var read = JsonConvert.DeserializeObject<PictureDownloadedConfigModel>(File.ReadAllText(db));
            Assert.True(read.NotInClientOpenned);
            Assert.Equal(new[] { saved }, read.FileList);
        }

        [Fact]
        public void OutputsOfATaskGetOneSavePathEachInsideTheDownloadFolder()
        {
            string Template(string name) => (string)typeof(PictureNormalOptionalItem).GetProperty(name).GetCustomAttribute<OptionalPropertyAttribute>().Default;
            var isUnderDir = typeof(DownloadMgr).GetMethod("IsUnderDir", BindingFlags.NonPublic | BindingFlags.Static);
            bool IsUnderDir(string path, string dir) => (bool)isUnderDir.Invoke(null, new object[] { path, dir });
            var task = (ITaskVM)TaskVM(("Id", 7L), ("ShowId", "P7"), ("TaskName", "Hall"));
            var outputs = new[] { "7/frames/a/out.png", "7/frames/b/out.png", "7/frames/a/out.png" }.Select(m => new RenderOutputFileModel { Name = m }).ToList();

            // As NewDownload names them with renaming on: an output listed twice is taken once, a
            // second file of the same name is counted; the folder is the task's.
            var same = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var names = outputs.Distinct(new RenderOutputCompare())
                .Select(m => DownloadTaskService.CalcFilenameFormat2(Template("DownloadOutputTemplate"), true, m.Name, out _, m: task, samerenamemap: same)).ToList();
            Assert.Equal(new[] { "out.png", "out-1.png" }, names);
            var folder = DownloadTaskService.CalcFilenameFormat2(Template("DownloadOutputTemplate_Folder"), true, outputs[0].Name, out _, m: task, samerenamemap: same);
            Assert.Equal("HallP7", folder);

            // The save path must stay inside the download folder: not above it, nor in a folder
            // whose name only starts like it.
            var dir = Path.Combine(Path.GetTempPath(), "garlezo-down");
            Assert.True(IsUnderDir(Path.Combine(dir, folder, names[1]), dir));
            Assert.True(IsUnderDir(Path.Combine(dir.ToUpperInvariant(), folder, names[1]), dir + Path.DirectorySeparatorChar));
            Assert.False(IsUnderDir(Path.Combine(dir, "..", folder, names[1]), dir));
            Assert.False(IsUnderDir(Path.Combine(dir + "2", folder, names[1]), dir));
        }

        [Fact]
        public void ArchiveDownloadEndsWithoutItsArchiveAndUnpackedFolder()
        {
            // The end of NewDownload's archive route (FileDelete): "<ShowId>_<time>.7z", its
            // partial download and the folder it was unpacked into go.
            var dir = NewFolder();
            var archive = Path.Combine(dir, "P7_0610120000000.7z");
            File.WriteAllBytes(archive, new byte[1]);
            File.WriteAllBytes(archive + ".dl", new byte[1]);
            Directory.CreateDirectory(Path.Combine(dir, "P7_0610120000000", "a"));
            File.WriteAllBytes(Path.Combine(dir, "P7_0610120000000", "a", "out.png"), new byte[1]);

            typeof(DownloadMgr).GetMethod("FileDelete", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { archive, "complate" });
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }

        [Fact]
        public async Task StopToSaveMarksTheTaskAndThePollFindsTheSavedImage()
        {
            var owner = await service.SignIn("picturesave");
            var id = service.AddTasks(owner, new { name = "hall", status = 1, rendername = "corona", renderoutputdir = "hall save/" })[0];
            var task = (await GetTasks(id)).Data.Single();
            // Only Corona renders can stop to save.
            Assert.True((bool)TaskVMType.GetProperty("CanStopToSave").GetValue(TaskVM(("RenderName", task.rendername))));
            Assert.False((bool)TaskVMType.GetProperty("CanStopToSave").GetValue(TaskVM(("RenderName", "vray"))));

            StopTaskToSaveItem Stop(string jobId)
            {
                var item = new StopTaskToSaveItem { SendData = new HandleJobIdModel { JobId = jobId, ID = id }, TaskId = id.ToString(), UserId = owner.ToString() };
                item.Errored += (s, e) => { };
                return item;
            }
            Assert.Equal(3, (await Stop("J1").StartAsync()).Code);
            Assert.Equal(0, (await Stop(task.jobid).StartAsync()).Code);
            Assert.True((await GetTasks(id)).Data.Single().StoppedSaveImage);
            Assert.Equal(3, (await Stop(task.jobid).StartAsync()).Code);

            // The saved image is polled for in the task's output folder: nothing until it is there,
            // then its size.
            var file = task.RenderOutputDir + (string)TaskVMType.GetField("MidFileName").GetRawConstantValue();
            Assert.Null(await new QueryFileInfoItem(file).StartAsync());
            Results(id, file);
            Assert.Equal(300, (await new QueryFileInfoItem(file).StartAsync()).Data);
        }

        [Fact]
        public async Task DeletingSelectedTasksReportsEachTask()
        {
            var owner = await service.SignIn("picturedelete");
            var ids = service.AddTasks(owner, new { name = "queued", status = 0 }, new { name = "rendering", status = 1 });
            var realTime = TimeSpanBuilder.Build(DateTime.Now, 2019, 1)[0];

            // As BtnBDel_Click deletes the selected rows: one call each, reported together.
            var items = new[] { ids[0], ids[1], 1L }.Select(id =>
            {
                var item = new DelTaskItem { ShowId = "S" + id, Id = id.ToString() };
                item.Url += realTime.UrlSub == "d5" ? "" : realTime.UrlSub;
                return item;
            }).ToList();
            var group = new ApiGroupTemplate<DelTaskItem, ApiResultBasic>(items);
            var done = new TaskCompletionSource<ApiGroupResultModel<DelTaskItem, ApiResultBasic>>();
            group.Complated += (s, e) => done.TrySetResult(e);
            group.Start();
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(60))));
            var result = done.Task.Result;

            // A rendering task must be stopped first; a gone one is not there.
            Assert.Equal(items, result.Results.Select(m => m.ApiItem));
            Assert.Equal(new[] { 0, 3, 8 }, result.Results.Select(m => m.Result.ResultData.Code));
            Assert.Equal(ApiGroupStatus.Both, result.Status);
            Assert.Equal(new[] { ids[1] }, (await GetTasks(ids[0], ids[1])).Data.Select(m => m.ID));
        }

        [Fact]
        public async Task CloneNeedsTheTaskFilesAndRendersEachCamera()
        {
            var owner = await service.SignIn("pictureclone");
            var ids = service.AddTasks(owner,
                new { name = "hall", type = 1, rendername = "corona", properties = new Dictionary<string, string> { ["_pass_limit"] = "100", ["_time_limit"] = "30" } },
                new { name = "lobby", type = 1 });
            service.Stub("stub/task/source", new { id = ids[0], name = "hall.max", content = Convert.ToBase64String(new byte[64]) });

            // The clone window first asks whether the task's files are still there.
            async Task<int> Exist(long id)
            {
                var item = new CheckTaskExistItem { SendData = new IdModel { Id = id } };
                item.Errored += (s, e) => { };
                return (await item.StartAsync()).Code;
            }
            Assert.Equal(0, await Exist(ids[0]));
            Assert.Equal(2, await Exist(ids[1]));
            Assert.Equal(8, await Exist(1));

            var model = new CloneTaskModel
            {
                Id = ids[0],
                Cameras = new List<CloneCameraModel>
                {
                    new CloneCameraModel { Name = "Cam01", Note = "front", Size = "1920*1080" },
                    new CloneCameraModel { Name = "Cam02", Size = "800*600" },
                },
                Properties = new Dictionary<string, string> { ["_pass_limit"] = "200", ["ShouldCreateSample"] = "1" },
            };
            Assert.Equal(0, (await new CloneTaskItem { SendData = model }.StartAsync()).Code);

            var clones = (await ListPage()).Where(m => m.Camera != null).OrderBy(m => m.Camera).ToList();
            Assert.Equal(new[] { "Cam01", "Cam02" }, clones.Select(m => m.Camera));
            Assert.All(clones, m => Assert.True(m.Name == "hall" && m.IsMiniCaleResult && m.Status == 1 && m.Properties["_pass_limit"] == "200" && m.Properties["_time_limit"] == "30"));
            Assert.Equal(new[] { "1920", "800" }, clones.Select(m => m.Properties["renderwidth"]));
        }
    }
}
