using System;
using System.Collections.Generic;
using System.IO;
using GARLEZO.Basic.Services.XEnum;
using GARLEZO.Client.Services;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Tasks;

namespace GARLEZO
{
    /// <summary>
    /// The video client's own start: single instance, its data folder, and the tasks the DCC
    /// plugins leave for it.
    /// </summary>
    public partial class App
    {
        private readonly object addTaskLocker = new object();
        private FileSystemWatcher addTaskWatcher;

        public bool IsTestMode { get; internal set; }

        public CefCheckStatus CefStatus { get; set; }

        /// <summary>
        /// Takes the client's running mark; a second start ends here, leaving the running client
        /// (which picks up the plugins' new tasks by itself) alone. The client's data lives in
        /// %LocalAppData%\GARLEZO.Client.Video.
        /// </summary>
        private void InitEx()
        {
            if (!this.TakeSingleton(AppKey, GuidX))
            {
                Environment.Exit(0);
            }
            SetLocalAppData(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppKey));
            Directory.CreateDirectory(LocalAppData);
        }

        /// <summary>
        /// Hands the tasks the plugins have left in LocalAppData\AddTask to CreateTaskService
        /// (through IRenderApp.AddTask), and keeps doing so for the files they add while a user is
        /// logged in.
        /// </summary>
        private void DoAddTask()
        {
            var dir = BuildAppDataFolder(ConstText.Folder_AddTaskDirName);
            if (AddTask == null)
            {
                AddTask = CreateTaskService.AddTask;
            }
            if (addTaskWatcher == null)
            {
                addTaskWatcher = new FileSystemWatcher(dir, "*.json");
                addTaskWatcher.Created += (s, e) => { if (IsLoginned) DoAddTask(); };
                addTaskWatcher.Changed += (s, e) => { if (IsLoginned) DoAddTask(); };
                addTaskWatcher.EnableRaisingEvents = true;
            }
            List<GARLEZO.Renders.Models.Tasks.PluginAddTaskModel> tasks;
            lock (addTaskLocker)
            {
                tasks = CreateTaskService.ReadAddTaskDir(dir);
            }
            if (tasks.Count > 0)
            {
                AddTask(tasks);
            }
        }
    }
}
