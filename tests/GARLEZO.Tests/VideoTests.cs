extern alias video;

using GARLEZO.Basic;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Services;
using GARLEZO.Video.Lib.Services.WebItems;
using video::GARLEZO.Video.Views.UCs;
using video::GARLEZO.Video.Views.Wnds;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The video client's jobs beneath its screens. Its transfers run on the transfer
    /// base of GARLEZO.Renders, which saves their progress through WPF's Application: under Mono a transfer
    /// runs up to its first save, so the tests drive what lies beneath it.
    /// </summary>
    [Collection("StandIn")]
    public class VideoTests : IClassFixture<StandInService>
    {
        internal const string Password = StandInService.Password;

        private readonly StandInService service;

        public VideoTests(StandInService service)
        {
            this.service = service;
        }

        /// <summary>
        /// The part of a task's package that has reached the service, or null.
        /// </summary>
        private byte[] Package(long id)
        {
            using (var client = new WebClient())
            {
                var data = JObject.Parse(client.DownloadString(service.Host + "stub/task/package?id=" + id))["data"];
                return data.Type == JTokenType.Null ? null : Convert.FromBase64String((string)data["content"]);
            }
        }

        private static Task<ApiResultBasic<List<RenderTaskModel>>> GetTasks(IEnumerable<long> ids)
        {
            var item = new GetSimpleTaskListItem { SendData = ids.ToList() };
            item.Errored += (s, e) => { };
            return item.StartAsync();
        }

        internal static byte[] RandomBytes(int length)
        {
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            return bytes;
        }

        internal static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "garlezo-video-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        private static string NewFile(string dir, string name, int length)
        {
            var file = Path.Combine(dir, name);
            File.WriteAllBytes(file, RandomBytes(length));
            return file;
        }

        private static async Task<bool> Until(Func<Task<bool>> done, int seconds = 60)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!await done())
            {
                if (DateTime.Now > until)
                {
                    return false;
                }
                await Task.Delay(200);
            }
            return true;
        }

        /// <summary>
        /// Runs CreateTaskService's package step with the zip of .NET (7-Zip is a Windows program)
        /// in a folder of the test.
        /// </summary>
        private static async Task<UploadTask> CreateGroup(List<PluginAddTaskModel> tasks, string zipDir, EventHandler<ZipEventArgsBasic> progress, EventHandler<string> stopped = null)
        {
            var category = CreateTaskService.ZipCategory;
            var cacheDir = CreateTaskService.ZipFileCacheDir;
            CreateTaskService.ZipCategory = ZipCategory.DotNetZip;
            CreateTaskService.ZipFileCacheDir = zipDir;
            CreateTaskService.TaskZippedProcessChanged += progress;
            CreateTaskService.StopCreateTask += stopped;
            try
            {
                return await CreateTaskService.CreateGroupAsync(tasks);
            }
            finally
            {
                CreateTaskService.ZipCategory = category;
                CreateTaskService.ZipFileCacheDir = cacheDir;
                CreateTaskService.TaskZippedProcessChanged -= progress;
                CreateTaskService.StopCreateTask -= stopped;
            }
        }

        [Fact]
        public void PluginTaskFileNotYetWrittenIsLeftForItsNextChange()
        {
            var addTaskDir = NewFolder();
            var file = Path.Combine(addTaskDir, "hall.json");
            // The watcher's Created event: the plugin has made the file, not yet written it.
            File.WriteAllText(file, "");
            Assert.Empty(CreateTaskService.ReadAddTaskDir(addTaskDir));
            Assert.True(File.Exists(file));

            File.WriteAllText(file, JsonConvert.SerializeObject(new[] { new { Name = "hall Cam01" } }));
            Assert.Equal(new[] { "hall Cam01" }, CreateTaskService.ReadAddTaskDir(addTaskDir).Select(m => m.Name));
        }

        [Fact]
        public async Task PluginTaskFileBecomesTasksWhosePackageUploadReachesTheService()
        {
            await service.SignIn("vid_create");
            var dir = NewFolder();
            var scene = NewFile(dir, "hall.max", 3000);
            var list = Path.Combine(dir, "files.txt");
            File.WriteAllLines(list, new[] { NewFile(dir, "wall.jpg", 1000) });
            var addTaskDir = Directory.CreateDirectory(Path.Combine(dir, ConstText.Folder_AddTaskDirName)).FullName;
            // What a plugin leaves for App.DoAddTask: the tasks of a scene, one a camera.
            File.WriteAllText(Path.Combine(addTaskDir, "hall.json"), JsonConvert.SerializeObject(new[] { "Cam01", "Cam02" }.Select(cam => new
            {
                Name = "hall " + cam,
                FileName = scene,
                FileListName = list,
                IniFile = NewFile(dir, cam + ".ini", 500),
                SoftName = "3dsmax",
                SoftVersion = "2020",
                FrameList = "1-10",
                Type = 1,
                Cameras = new[] { new { Name = cam } },
            })));

            var tasks = CreateTaskService.ReadAddTaskDir(addTaskDir);
            Assert.Equal(new[] { "hall Cam01", "hall Cam02" }, tasks.Select(m => m.Name));
            Assert.Empty(Directory.GetFiles(addTaskDir));

            long zipSource = 0;
            UploadTask upload = null;
            try
            {
                upload = await CreateGroup(tasks, Path.Combine(dir, "zipping"), (s, e) => zipSource = Math.Max(zipSource, ((ZipEventArgs)e).FileSize));

                var ids = upload.TaskIdList;
                var created = (await GetTasks(ids)).Data.OrderBy(m => m.ID).ToList();
                Assert.Equal(new[] { "hall Cam01", "hall Cam02" }, created.Select(m => m.Name));
                Assert.Equal(new[] { "Cam01", "Cam02" }, created.Select(m => m.Camera));
                Assert.Equal(TaskPreviewStatus.Uploading, CreateTaskService.GetTaskPreviewStatus(ids[0]));
                // One package for both: the scene, the files of its list and the tasks' ini files.
                Assert.Equal(5000, zipSource);
                var unpacked = Path.Combine(dir, "unpacked");
                System.IO.Compression.ZipFile.ExtractToDirectory(upload.Filename, unpacked);
                Assert.Equal(new[] { "Cam01.ini", "Cam02.ini", "hall.max", "wall.jpg" }, Directory.GetFiles(unpacked).Select(Path.GetFileName).OrderBy(m => m, StringComparer.Ordinal));
                // The upload's connection test block reaches the service. Its next step, the first
                // save of its progress, is where Mono stops it.
                var bytes = File.ReadAllBytes(upload.Filename);
                byte[] package = null;
                Assert.True(await Until(() => Task.FromResult((package = Package(ids[0])) != null)));
                Assert.Equal(bytes.Take(package.Length), package);
            }
            finally
            {
                if (upload != null)
                {
                    TransferItemBase.RemoveThis(upload);
                }
            }
        }

        [Fact]
        public async Task PackageStoppedWhileZippingEndsItsTasksAndItsProgressEntry()
        {
            await service.SignIn("vid_zipstop");
            var dir = NewFolder();
            var task = new PluginAddTaskModel { Name = "lobby", FileName = NewFile(dir, "lobby.max", 3000), SoftName = "3dsmax", SoftVersion = "2020", FrameList = "1", Type = 1 };
            ZipEventArgs zipping = null;
            string stopped = null;
            var zipDir = Path.Combine(dir, "zipping");

            // The zipping list stops a package by setting IsStoped on its progress.
            var upload = await CreateGroup(new List<PluginAddTaskModel> { task }, zipDir, (s, e) =>
            {
                zipping = zipping ?? (ZipEventArgs)e;
                e.IsStoped = true;
            }, (s, e) => stopped = e);

            Assert.Null(upload);
            // The list removes the entry of the package by the GUID its progress came with.
            Assert.Equal(zipping.GUID, stopped);
            Assert.Empty(Directory.GetFiles(zipDir));
            Assert.Equal(0, CreateTaskService.GetTaskPreviewStatus(zipping.TaskIdList[0]));
            // The tasks made for it are removed from the service.
            Assert.True(await Until(async () => (await GetTasks(zipping.TaskIdList)).Code == 8));
        }

        [Fact]
        public async Task FrameResultOfATaskIsDownloadedFromTheService()
        {
            var owner = await service.SignIn("vid_download");
            var ids = service.AddTasks(owner, new { name = "hall", status = 1, properties = new { rendoutputfilename = "D:/out/hall.png" } }, new { name = "gone", status = 2 });
            var image = RandomBytes(300 * 1024);
            var files = new[] { ids[0] + "/hall_Alpha0012.png", ids[0] + "/hall0012.png" };
            service.Stub("stub/task/result", new
            {
                id = ids[0],
                frames = new[] { new { frameindex = 12, status = 5, files = new[] { new { name = files[0], content = Convert.ToBase64String(RandomBytes(100)) }, new { name = files[1], content = Convert.ToBase64String(image) } } } },
            });
            // The frame row as the task detail window makes it from the frame list.
            var frame = new FrameVM
            {
                TaskId = ids[0],
                FrameIndex = 12,
                DataCenter = 1,
                FileList = new List<FrameFileModel> { new FrameFileModel { Name = files[0], Size = 100 }, new FrameFileModel { Name = files[1], Size = image.Length } },
            };

            // The task's output name, from the service, picks the frame's main file.
            Assert.Equal(1, await DownloadMgr.GetMainFileName(ids[0], frame));
            var simple = await DownloadMgr.GetTaskSimpleInfo(ids[0]);
            Assert.Equal(("hall", ".png", "hall", owner), (simple.OutputFilename, simple.OutputFileExt, simple.TaskName, simple.OwnerId));
            Assert.Same(simple, await DownloadMgr.GetTaskSimpleInfo(ids[0]));
            // A task gone from the service has nothing to save (MakeSavePath gives no path).
            Assert.Equal(0, (await new DelTaskItem { Id = ids[1].ToString() }.StartAsync()).Code);
            Assert.Null(await DownloadMgr.GetTaskSimpleInfo(ids[1]));

            // The download DownloadMgr.NewDownload makes for the main file (its folder is the
            // signed-in user's of WPF's Application: a folder of the test), and its block.
            var save = Path.Combine(NewFolder(), simple.ShowId + "-" + simple.TaskName, "hall0012.png");
            // The block first copies the placeholder the file shows until it is whole from the
            // program's folder; the test host's folder has none, so it is put there already.
            Directory.CreateDirectory(Path.GetDirectoryName(save));
            File.WriteAllText(save, "");
            var download = new DownloadFrame { TaskShow = simple.ShowId, DataCenter = 1, FileSize = image.Length, Filename = save, TaskShowId = simple.ShowId, TaskIdList = new List<long> { ids[0] }, ServerFilename = files[1], UserId = owner };
            try
            {
                var block = new DownloadFrame2Item { TransferItemBase = download, DataCenter = 1, StartPosition = 0, BlockSize = image.Length, Url = "api/v1/quavera/task/download/" + files[1] };
                var done = new TaskCompletionSource<bool>();
                block.TransferCompleted += (s, e) => done.TrySetResult(true);
                block.TransferErrored += (s, e) => done.TrySetResult(false);
                block.Start();

                Assert.True(await done.Task);
                Assert.Equal(image, File.ReadAllBytes(save + ".dl"));

                // A block whose data centre cannot be reached has written nothing: it fails.
                var refused = new DownloadFrame2Item { TransferItemBase = download, DataCenter = 1, StartPosition = 0, BlockSize = image.Length, Url = block.Url, Host = "http://127.0.0.1:1/" };
                var refusedDone = new TaskCompletionSource<bool>();
                refused.TransferCompleted += (s, e) => refusedDone.TrySetResult(true);
                refused.TransferErrored += (s, e) => refusedDone.TrySetResult(false);
                refused.Start();
                Assert.False(await refusedDone.Task);
            }
            finally
            {
                TransferItemBase.RemoveThis(download);
            }
        }

        [Fact]
        public async Task PreviewOfARenderingFrameBringsItsProgressAndImageSoFar()
        {
            var owner = await service.SignIn("vid_preview");
            var id = service.AddTasks(owner, new { name = "hall", status = 1 })[0];
            var image = RandomBytes(2000);
            service.Stub("stub/task/rendering", new { id, frameindex = 3, taskid = 7003, progress = "45%", snapshot = Convert.ToBase64String(image) });
            service.Stub("stub/task/rendering", new { id, frameindex = 4, taskid = 7004, progress = "0%" });

            // As the task detail window asks for the frame selected (status 4, rendering).
            GetPreviewImageItem Item(string jobid, long frametaskid) => new GetPreviewImageItem { FrameId = 3, DataCenter = 1, SendData = new PreviewModel { jobid = jobid, frametaskid = frametaskid } };
            var shot = await Item("J" + id, 7003).StartAsync();
            var early = await Item("J" + id, 7004).StartAsync();
            var other = Item("J1", 7003);
            other.Errored += (s, e) => { };

            Assert.Equal("45%", shot.Data.Progress);
            Assert.Equal(image, Convert.FromBase64String(shot.Data.Snapshort));
            // No image yet: the window shows the progress alone.
            Assert.Equal(("0%", ""), (early.Data.Progress, early.Data.Snapshort));
            Assert.Equal(8, (await other.StartAsync()).Code);
        }

        [Fact]
        public void TaskRowShowsItsResultTransferOnlyOnceAllFramesAreDone()
        {
            var row = new RenderTaskVM { Total = 10, ComplatedCount = 9, IsTransferingItem = true };
            Assert.False(row.IsVideoTransfering);
            row.ComplatedCount = 10;
            Assert.True(row.IsVideoTransfering);
            row.IsTransferingItem = false;
            Assert.False(row.IsVideoTransfering);
        }
    }

    [CollectionDefinition(Name, DisableParallelization = true)]
    public class VideoLocalFilesCollection
    {
        public const string Name = "Video local files";
    }

    /// <summary>
    /// The video client's jobs on files other tests use too (the login history of
    /// BasicServicesTests, the settings file of TestOptional): run alone, after the others.
    /// </summary>
    [Collection(VideoLocalFilesCollection.Name)]
    public class VideoLocalFilesTests : IClassFixture<StandInService>
    {
        private readonly StandInService service;

        public VideoLocalFilesTests(StandInService service)
        {
            this.service = service;
            // A first start: no settings file yet (any Optional type keeps its settings in
            // %APPDATA%\<entry assembly>\config.json).
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetEntryAssembly().GetName().Name, "config.json"));
        }

        [Fact]
        public async Task LoginAsTheLoginWindowDoesKeepsTheUserAndRebuildsItsSavedDownload()
        {
            var owner = (long)JObject.Parse(service.Post("stub/user", JsonConvert.SerializeObject(new { username = "vid_login", password = VideoTests.Password })))["data"];

            // LoginWnd.Button_Click and LoginItem_Complated, with auto login and no remembered password.
            var login = new LoginItem { SendData = new LoginModel { Username = "vid_login", Password = VideoTests.Password } };
            Assert.Equal(LoginCondition.Pass, await login.WaitIfCondition());
            var done = new TaskCompletionSource<bool>();
            login.Errored += (s, e) => done.TrySetResult(false);
            login.Complated += (s, e) =>
            {
                LocalStorage.LoginComplate(login.SendData.Username, "", true);
                done.TrySetResult(true);
            };
            login.Start();
            Assert.True(await done.Task);
            var remembered = LocalStorage.GetLoginModel();
            Assert.Equal(("vid_login", "", true), (remembered.Username, remembered.GetRPassword(), remembered.Auto));

            // A download the user's last session saved (DownloadMgr.NewDownload's, as the transfer
            // base writes it), beside a damaged one, in the user's transfer folder.
            var folder = Path.Combine(VideoTests.NewFolder(), ConstText.constFolder_TransferDirName, "vid_login");
            Directory.CreateDirectory(Path.Combine(folder, "downloadframe"));
            var saved = new DownloadFrame { TaskShow = "K1", DataCenter = 2, FileSize = 300, Filename = "D:\\out\\hall0012.png", FrameId = 50001, TaskIdList = new List<long> { 10001 }, ServerFilename = "10001/hall0012.png", UserId = owner };
            TransferItemBase.RemoveThis(saved);
            typeof(TransferItemBase).GetMethod("TransferToConfigPrivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(saved, null);
            File.WriteAllText(Path.Combine(folder, "downloadframe", "a.json"), JsonConvert.SerializeObject(saved.TransferConfig));
            File.WriteAllText(Path.Combine(folder, "downloadframe", "b.json"), "{\"Cate\":");

            // App.LoginComplated: every *.json under the folder is rebuilt for this login.
            var rebuilt = Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(m => m).Select(m => TransferItemBase.BuildFromConfigFile(m, ApiBasic.S_LoginIndex)).ToList();
            try
            {
                Assert.Null(rebuilt[1]);
                var download = Assert.IsType<DownloadFrame>(rebuilt[0]);
                Assert.Contains(download, TransferItemBase.TransferItemList);
                Assert.Equal((saved.ServerFilename, saved.FrameId, owner, (long?)null, saved.Filename, (int?)2, 300L), (download.ServerFilename, download.FrameId, download.UserId, download.SubuserId, download.Filename, download.DataCenter, download.FileSize));
                Assert.Equal(new[] { 10001L }, download.TaskIdList);
                Assert.Equal(ApiBasic.S_LoginIndex, download.LoginIndex);
            }
            finally
            {
                foreach (var item in rebuilt.Where(m => m != null))
                {
                    TransferItemBase.RemoveThis(item);
                }
            }
        }

        [Fact]
        public void VideoSettingsSavedInTheSettingsWindowAreReadAtTheNextStart()
        {
            var first = Optional<VideoOptional>.Current.NormalOptionalItem;
            Assert.Equal((true, (string)null, true, false), (first.IsUsingDownload, first.DownloadDir, first.Used7Zip.GetValueOrDefault(true), first.IsRechangeName));
            var cacheDir = CreateTaskService.ZipFileCacheDir;
            try
            {
                // As OptionalWnd.SaveOptionalBtn_Click saves them.
                var edit = Optional<VideoOptional>.Current.CopyEditObject();
                edit.NormalOptionalItem.DownloadDir = "D:\\renders";
                edit.NormalOptionalItem.ZipCacheDir = "E:\\zipping";
                edit.NormalOptionalItem.Used7Zip = false;
                edit.NormalOptionalItem.Line = 2;
                edit.NormalOptionalItem.IsRechangeName = true;
                edit.SaveToCurrent();

                Assert.Equal("D:\\renders", Optional<VideoOptional>.Current.NormalOptionalItem.DownloadDir);
                Assert.Equal("E:\\zipping", CreateTaskService.ZipFileCacheDir);
                var next = new VideoOptional().NormalOptionalItem;
                Assert.Equal(("D:\\renders", "E:\\zipping", false, 2, true), (next.DownloadDir, next.ZipCacheDir, next.Used7Zip.GetValueOrDefault(true), next.Line, next.IsRechangeName));
            }
            finally
            {
                CreateTaskService.ZipFileCacheDir = cacheDir;
            }
        }
    }
}
