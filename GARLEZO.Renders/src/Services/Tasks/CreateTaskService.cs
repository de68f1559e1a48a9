using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.Zip;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.ExtFileHandlers;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GARLEZO.Renders.Services.Tasks
{
    /// <summary>
    /// Creates the render tasks the DCC plugins hand over. The tasks of one scene form a group:
    /// each is checked and shown to PreviewHandleTask, then created on the service; the scene and
    /// its files are packed into one archive (ZipCategory) and the archive is uploaded once for
    /// all of the group's tasks by UploadTask.
    /// </summary>
    public static class CreateTaskService
    {
        /// <summary>
        /// The TaskPreviewStatus of each task being created.
        /// </summary>
        private static readonly Dictionary<long, int> previewStatus = new Dictionary<long, int>();

        /// <summary>
        /// Raised for each task before it is created; handlers may change it (e.g. the plugin
        /// versions) and return when they are done.
        /// </summary>
        public static event EventHandler<PluginAddTaskModel> PreviewHandleTask;

        /// <summary>
        /// Progress of a package being zipped; a handler sets IsStoped to cancel it.
        /// </summary>
        public static event EventHandler<ZipEventArgsBasic> TaskZippedProcessChanged;

        /// <summary>
        /// A package was given up (cancelled or failed); the argument is the GUID of its zip
        /// progress.
        /// </summary>
        public static event EventHandler<string> StopCreateTask;

        /// <summary>
        /// New tasks were created on the service.
        /// </summary>
        public static event EventHandler NewTaskCreated;

        /// <summary>
        /// The task area chosen for the user; 0: none.
        /// </summary>
        public static int DataCenter { get; set; }

        /// <summary>
        /// The user's line tag; any tag other than "A" uploads with engine 0.
        /// </summary>
        public static string UserLineTag { get; set; }

        /// <summary>
        /// Upload engine of the "A" line: 1 hands the whole file to the upload tool, others send
        /// blocks.
        /// </summary>
        public static int UploadEngine { get; set; }

        /// <summary>
        /// The network line the transfers use (0 to 3, see LineCate).
        /// </summary>
        public static int LineCate
        {
            get => IpLocker.LineSelector;
            set => IpLocker.LineSelector = value;
        }

        public static ZipCategory ZipCategory { get; set; } = ZipCategory.Zip7_Default;

        /// <summary>
        /// Folder of the packages being made; empty: the system's temporary folder.
        /// </summary>
        public static string ZipFileCacheDir { get; set; }

        /// <summary>
        /// 0 when the task has no local work left, 2 while its files are gathered, 3 while they
        /// are zipped, 1 while they are uploaded.
        /// </summary>
        public static int GetTaskPreviewStatus(long id)
        {
            lock (previewStatus)
            {
                return previewStatus.TryGetValue(id, out var status) ? status : 0;
            }
        }

        private static void SetPreviewStatus(IEnumerable<long> ids, int status)
        {
            lock (previewStatus)
            {
                foreach (var id in ids)
                {
                    if (status == 0)
                    {
                        previewStatus.Remove(id);
                    }
                    else
                    {
                        previewStatus[id] = status;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the tasks the plugins have left in the folder (LocalAppData\AddTask): each
        /// *.json file holds a list of tasks and is removed once read. A file still being written,
        /// or made and not yet written (its JSON reads as null), stays for the next time.
        /// </summary>
        public static List<PluginAddTaskModel> ReadAddTaskDir(string dir)
        {
            var list = new List<PluginAddTaskModel>();
            if (!Directory.Exists(dir))
            {
                return list;
            }
            foreach (var file in Directory.GetFiles(dir, "*.json").OrderBy(m => File.GetLastWriteTime(m)))
            {
                try
                {
                    var tasks = JsonConvert.DeserializeObject<List<PluginAddTaskModel>>(File.ReadAllText(file));
                    if (tasks == null)
                    {
                        continue;
                    }
                    File.Delete(file);
                    list.AddRange(tasks.Where(m => m != null));
                }
                catch (IOException e)
                {
                    Logger.Info.LogFastV("add task file in use:", file, e.Message);
                }
                catch (JsonException e)
                {
                    Logger.Error.LogFastV("add task file unreadable:", file, e.Message);
                }
            }
            return list;
        }

        /// <summary>
        /// IRenderApp.AddTask: creates the tasks, one package for the tasks of each scene, on
        /// worker threads.
        /// </summary>
        public static void AddTask(List<PluginAddTaskModel> tasks)
        {
            if (tasks == null)
            {
                return;
            }
            foreach (var group in tasks.Where(m => m != null).GroupBy(m => ((string.IsNullOrEmpty(m.FileName) ? m.FileListName : m.FileName) ?? "").ToLowerInvariant()))
            {
                var list = group.ToList();
                Task.Run(async () =>
                {
                    try
                    {
                        await CreateGroupAsync(list);
                    }
                    catch (Exception e)
                    {
                        Logger.Error.LogFastV("create task failed:", e.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Creates the tasks of one scene and starts the upload of their package. Returns the
        /// upload, or null when no task was created or the package was not made.
        /// </summary>
        public static async Task<UploadTask> CreateGroupAsync(List<PluginAddTaskModel> tasks)
        {
            var group = new TaskGroupModel(Guid.NewGuid().ToString("N"), tasks.Count)
            {
                Name = tasks[0].Name,
                GroupName = tasks[0].GroupName,
                DataCenter = DataCenter,
                UserLineTag = string.IsNullOrEmpty(UserLineTag) ? "A" : UserLineTag,
                IniFile = tasks[0].IniFile,
                TempIniFile = tasks[0].TempIniFile,
            };

            var valid = new List<PluginAddTaskModel>();
            foreach (var task in tasks)
            {
                string errmsg = "";
                if (task.CheckValid(ref errmsg))
                {
                    valid.Add(task);
                }
                else
                {
                    group.ErrorList.Add((task.Name ?? "") + ": 任务信息不完整" + errmsg);
                }
            }

            foreach (var task in valid)
            {
                PreviewHandleTask?.Invoke(null, task);
                await CreateOnServiceAsync(task, group);
            }
            if (group.SuccessList.Count == 0)
            {
                ShowErrors(group);
                return null;
            }
            var ids = group.SuccessList.Select(m => m.NewId).ToList();
            NewTaskCreated?.Invoke(null, EventArgs.Empty);

            SetPreviewStatus(ids, TaskPreviewStatus.Arranging);
            var renames = new Dictionary<string, string>();
            var files = GatherFiles(valid, group, renames);
            if (files == null)
            {
                GiveUp(group, ids, null);
                return null;
            }

            SetPreviewStatus(ids, TaskPreviewStatus.Zipping);
            var zipped = Zip(files.Values.ToList(), renames, group, ids);
            if (zipped == null)
            {
                return null;
            }

            new UpdateZipFileSizeItem
            {
                SendData = zipped,
                IsGnoreWebException = true,
            }.IgnoreErrors().Start();

            SetPreviewStatus(ids, TaskPreviewStatus.Uploading);
            var upload = new UploadTask
            {
                Filename = group.FileName,
                FileSize = group.FileSize,
                TaskIdList = ids,
                DataCenter = group.DataCenter == 0 ? 1 : group.DataCenter,
                Server = group.Server,
                TaskName = group.Name,
                TaskShow = group.Name,
                TaskGroup = group.Guid,
                UserLineTag = group.UserLineTag,
                TransferEngine = group.UserLineTag != "A" ? 0 : UploadEngine,
            };
            upload.StatusChanged += (s, e) =>
            {
                var status = ((UploadTask)s).Status;
                if (status == TransferStatus.Completed || status == TransferStatus.Stopped || status == TransferStatus.Errored)
                {
                    SetPreviewStatus(ids, 0);
                }
            };
            upload.Start();
            ShowErrors(group);
            return upload;
        }

        private static async Task CreateOnServiceAsync(PluginAddTaskModel task, TaskGroupModel group)
        {
            var item = new CreateTaskItem
            {
                SendData = task,
                TaskDataCenter = group.DataCenter == 0 ? null : group.DataCenter.ToString(),
            };
            // The failures are told together once the group is done.
            item.Errored += (s, e) => { };
            string exception = null;
            item.Exception += (s, e) => exception = e.Exception.Message;
            var result = await item.StartAsync();
            if (result != null && result.IsSuccess() && result.Id > 0)
            {
                group.SuccessList.Add(new TaskCreateCompleteModel
                {
                    NewId = result.Id,
                    TaskName = task.Name,
                    TaskGroup = group.Guid,
                    DataCenter = group.DataCenter,
                });
            }
            else
            {
                group.ErrorList.Add((task.Name ?? "") + ": " + (result?.GetErrorMsg() ?? exception ?? "创建失败"));
                group.ErrCodeList.Add(result?.Code ?? -1);
            }
        }

        /// <summary>
        /// 资产整理: the scene (under FileRenameName when the plugin gives one), the files its
        /// list names and the tasks' ini files, with the files these bring in, one per name (the
        /// newest of a name wins). Null when the scene or its list is missing.
        /// </summary>
        private static Dictionary<string, string> GatherFiles(List<PluginAddTaskModel> tasks, TaskGroupModel group, Dictionary<string, string> renames)
        {
            var task = tasks[0];
            var pairs = new Dictionary<string, DateTime>();
            var files = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(task.FileName))
            {
                if (!File.Exists(task.FileName))
                {
                    group.ErrorList.Add(task.Name + ": 场景文件不存在 " + task.FileName);
                    return null;
                }
                MakeUpFiles.AddAndHandleFile(task.FileName, pairs, files, string.IsNullOrEmpty(task.FileRenameName) ? null : task.FileRenameName, renames);
            }
            if (!string.IsNullOrEmpty(task.FileListName))
            {
                if (!File.Exists(task.FileListName))
                {
                    group.ErrorList.Add(task.Name + ": 文件列表不存在 " + task.FileListName);
                    return null;
                }
                foreach (var file in File.ReadAllLines(task.FileListName).Select(m => m.Trim()).Where(m => m.Length > 0))
                {
                    MakeUpFiles.AddAndHandleFile(file, pairs, files, null, renames);
                }
            }
            foreach (var file in tasks.SelectMany(m => new[] { m.IniFile, m.TempIniFile }).Where(m => !string.IsNullOrEmpty(m)))
            {
                MakeUpFiles.AddAndHandleFile(file, pairs, files, null, renames);
            }
            if (files.Count == 0)
            {
                group.ErrorList.Add(task.Name + ": 没有可上传的文件");
                return null;
            }
            return files;
        }

        /// <summary>
        /// Packs the files, reporting the progress; null when the package was cancelled or not
        /// made (the tasks are then removed from the service).
        /// </summary>
        private static UpdateZipFileModel Zip(List<string> files, Dictionary<string, string> renames, TaskGroupModel group, List<long> ids)
        {
            var dir = string.IsNullOrEmpty(ZipFileCacheDir) ? Path.Combine(Path.GetTempPath(), ConstText.constFolder_ZippingTaskDirName) : ZipFileCacheDir;
            Directory.CreateDirectory(dir);
            var cate = ZipCategory;
            bool sevenZip = cate == ZipCategory.Zip7 || cate == ZipCategory.Zip7Exe;
            var zipFile = Path.Combine(dir, group.Guid + (sevenZip ? ".7z" : ".zip"));
            long srcSize = files.Sum(m => new FileInfo(m).Length);
            var args = new ZipEventArgs
            {
                GUID = group.Guid,
                TaskName = group.Name,
                FileSize = srcSize,
                TaskIdList = ids,
            };
            TaskZippedProcessChanged?.Invoke(null, args);
            var lastShown = DateTime.MinValue;
            Func<long, bool> process = size =>
            {
                args.Ziped = size;
                if (DateTime.Now - lastShown > TimeSpan.FromMilliseconds(500))
                {
                    lastShown = DateTime.Now;
                    TaskZippedProcessChanged?.Invoke(null, args);
                }
                return args.IsStoped;
            };
            var watch = Stopwatch.StartNew();
            string error = null;
            bool ok;
            try
            {
                ok = sevenZip
                    ? SeventZipExeFile.ZipFiles(files.ToArray(), zipFile, Path.GetFileName, process, null, renames, true, out error)
                    : Basic.Services.Zip.ZipFile.ZipFiles(files.ToArray(), zipFile, Path.GetFileName, process, null, renames, true);
            }
            catch (Exception e)
            {
                ok = false;
                error = e.Message;
            }
            if (!ok || args.IsStoped || !File.Exists(zipFile))
            {
                if (!args.IsStoped)
                {
                    group.ErrorList.Add(group.Name + ": 压缩失败 " + error);
                }
                GiveUp(group, ids, zipFile);
                return null;
            }
            args.SetCompleted();
            TaskZippedProcessChanged?.Invoke(null, args);
            group.FileName = zipFile;
            group.FileSize = new FileInfo(zipFile).Length;
            return new UpdateZipFileModel
            {
                TaskIds = ids,
                ZipSize = group.FileSize,
                ziptimespan = ((long)watch.Elapsed.TotalMilliseconds).ToString(),
                zipcate = ((int)cate).ToString(),
                zipsrcsize = srcSize.ToString(),
            };
        }

        /// <summary>
        /// Ends a group whose package will not be made: its zip progress goes, the created tasks
        /// are removed from the service and the reasons are shown.
        /// </summary>
        private static void GiveUp(TaskGroupModel group, List<long> ids, string zipFile)
        {
            StopCreateTask?.Invoke(null, group.Guid);
            SetPreviewStatus(ids, 0);
            if (zipFile != null)
            {
                try
                {
                    File.Delete(zipFile);
                }
                catch (Exception e)
                {
                    Logger.Error.LogFastV("zip delete failed:", zipFile, e.Message);
                }
            }
            foreach (var id in ids)
            {
                new DelTaskItem { Id = id.ToString(), IsGnoreWebException = true }.IgnoreErrors().Start();
            }
            ShowErrors(group);
        }

        private static void ShowErrors(TaskGroupModel group)
        {
            if (group.ErrorList.Count > 0)
            {
                Logger.Error.LogFastV("create task errors:", group.Guid, string.Join("; ", group.ErrorList), string.Join(",", group.ErrCodeList));
                MsgBoxEx.ShowMsg(0, "任务创建失败:\n" + string.Join("\n", group.ErrorList));
            }
        }

        private static T IgnoreErrors<T>(this T item) where T : ApiBasicItem<ApiResultBasic>
        {
            item.Errored += (s, e) => { };
            return item;
        }
    }
}
