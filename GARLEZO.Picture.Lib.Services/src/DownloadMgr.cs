/*
 * Resolves where a render task's output files are saved on disk and starts their downloads, either
 * file by file or as one 7z archive that a background thread extracts and moves into place. Save
 * paths come from the optional templates and must stay inside the chosen download directory. The
 * directory each task used is recorded in two maps, which are loaded once from a JSON file under
 * LocalAppData and rewritten whole after each change. NewDownload drives the flow: it resolves
 * paths through CalcSavePathToDir, asks about overwriting, and hands each file to
 * CreateDownloadTaskImpl, which builds and starts a DownloadFrame.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Picture.Lib.Models;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using static GARLEZO.Renders.Services.Extends.IRenderAppEx;

namespace GARLEZO.Picture.Lib.Services
{
    /// <summary>
    /// All state is static and shared by every caller. Changes to the two maps and to NextDirId are
    /// made inside lock (Locker).
    /// </summary>
    public static class DownloadMgr
    {
        /// <summary>
        /// Load marker for the maps. Any value other than DateTime.MinValue means the file has not
        /// been read yet; LoadMore sets it to MinValue on both its success path and its fallback
        /// path.
        /// </summary>
        private static DateTime MinDbHas { get; set; } = DateTime.Now;
        /// <summary>
        /// Maps each task id to the id of the download directory it was last saved under. It is
        /// persisted as r2 and replaced wholesale by LoadMore.
        /// </summary>
        private static Dictionary<long, long> TaskId2DownloadDirId { get; set; } = new Dictionary<long, long>();
        /// <summary>
        /// Keyed by the lowercased download directory path, holding that directory's id. It is
        /// persisted as r1; new paths take their id from NextDirId.
        /// </summary>
        private static Dictionary<string, long> DownloadDirId2DirPath { get; set; } = new Dictionary<string, long>();
        /// <summary>
        /// Both separators, so paths written with either slash are trimmed or split the same way in
        /// IsUnderDir and NewDownloadAiExtend.
        /// </summary>
        static char[] PathSeparators = new char[] { '\\', '/' };

        /// <summary>
        /// The running client, called here in the plain form (using static does not bring in
        /// IRenderAppEx.GetApp, an extension method, under its simple name).
        /// </summary>
        private static GARLEZO.Renders.Services.App.IRenderApp GetApp(Application app)
        {
            return IRenderAppEx.GetApp(app);
        }

        /// <summary>
        /// Raised with a null sender from the extraction thread for the task's Id: IsExtracting is
        /// true before 7z runs and false after the files are moved. Handlers run synchronously on
        /// that background thread.
        /// </summary>
        public static event EventHandler<ExtractingStatusChangedEventArgs> ExtractingStatusChanged;

        private static string private_OverrideFileTipText = null;
        /// <summary>
        /// Localized text for the overwrite prompt, looked up under the key
        /// "DownloadMgr.OverrideFileTipText" on first read and then cached. Setting null or empty
        /// makes the next read look it up again; any other value replaces the text.
        /// </summary>
        public static string OverrideFileTipText
        {
            get
            {
                if (string.IsNullOrEmpty(private_OverrideFileTipText))
                {
                    private_OverrideFileTipText = LanguageS.GetConstText(nameof(DownloadMgr) + "." + nameof(OverrideFileTipText));
                }
                return private_OverrideFileTipText;
            }
            set
            {
                private_OverrideFileTipText = value;
            }
        }

        private static string private_OverrideBtnContent = null;
        /// <summary>
        /// Same lazy lookup and caching as OverrideFileTipText, keyed
        /// "DownloadMgr.OverrideBtnContent". NewDownload uses it as the label of the button that
        /// accepts overwriting.
        /// </summary>
        public static string OverrideBtnContent
        {
            get
            {
                if (string.IsNullOrEmpty(private_OverrideBtnContent))
                {
                    private_OverrideBtnContent = LanguageS.GetConstText(nameof(DownloadMgr) + "." + nameof(OverrideBtnContent));
                }
                return private_OverrideBtnContent;
            }
            set
            {
                private_OverrideBtnContent = value;
            }
        }

        private static string private_CancelBtnContent = null;
        /// <summary>
        /// Same lazy lookup and caching, keyed "DownloadMgr.CancelBtnContent". NewDownload uses it
        /// as the label of the button that declines overwriting.
        /// </summary>
        public static string CancelBtnContent
        {
            get
            {
                if (string.IsNullOrEmpty(private_CancelBtnContent))
                {
                    private_CancelBtnContent = LanguageS.GetConstText(nameof(DownloadMgr) + "." + nameof(CancelBtnContent));
                }
                return private_CancelBtnContent;
            }
            set
            {
                private_CancelBtnContent = value;
            }
        }

        #region download file path
        /// <summary>
        /// Guards writes to both maps, NextDirId and the file save, and serializes LoadMore calls
        /// made through LetHasTimeBlock.
        /// </summary>
        static object Locker = new object();

        /// <summary>
        /// Builds the full save path for one output file of a task and records in the maps which
        /// directory the task uses. Returns null when the name template yields nothing, when the
        /// shortened path cannot be built, or when the result falls outside the download directory.
        /// mustClientPath picks the client-wide DownloadDir over the task's own; onlyCalc
        /// suppresses the warning box.
        /// </summary>
        public static string CalcSavePath(ITaskVM vm, RenderOutputFileModel frame, bool mustClientPath
            , bool mustNotChangeFileName, bool onlyCalc = false, Dictionary<string, int> samerenamemap = null)
        {
            string camera = vm.Camera;

            string framename;
            // The file name template renames only when the caller allows it and the
            // DownloadChangeFileName option is on. samerenamemap is passed through so that all
            // names in one batch share one map.
            var filename = DownloadTaskService.CalcFilenameFormat2(Optional<PictureOptional>.Current.NormalOptional.DownloadOutputTemplate
                , !mustNotChangeFileName && Optional<PictureOptional>.Current.NormalOptional.DownloadChangeFileName
                , frame.Name, out framename, m: vm, samerenamemap: samerenamemap);
            if (filename == null)
            {
                return null;
            }

            // Lowercased so that the same directory typed with different case maps to one key in
            // DownloadDirId2DirPath.
            string ddir = (mustClientPath ?
                    Optional<PictureOptional>.Current.NormalOptional.DownloadDir
                    : vm.DownloadDir).ToLower();
            // Must run before the maps are read or saved. SaveDownloadPath rewrites the whole
            // file, so saving before the load would replace the stored entries with this one
            // alone.
            LetHasTimeBlock(vm.CreateTime.GetDateTime());

            // Known directory: the map and the file are touched only when the task is new or
            // pointed at a different directory, so repeat calls for the same task do no disk
            // write.
            if (DownloadDirId2DirPath.ContainsKey(ddir))
            {
                var dirId = DownloadDirId2DirPath[ddir];
                if (!TaskId2DownloadDirId.ContainsKey(vm.Id) || TaskId2DownloadDirId[vm.Id] != dirId)
                {
                    lock (Locker)
                    {
                        TaskId2DownloadDirId[vm.Id] = dirId;
                        SaveDownloadPath();
                    }
                }
            }
            else
            {
                // New directory: it takes the next id, and both maps get that id in one statement
                // before the file is rewritten. Example: with NextDirId 13, the path gets 13, the
                // task points to 13, and NextDirId becomes 14.
                lock (Locker)
                {
                    long newid = 0;
                    newid = NextDirId++;

                    TaskId2DownloadDirId[vm.Id] = DownloadDirId2DirPath[ddir] = newid;
                    SaveDownloadPath();
                }
            }

            // The folder template always has renaming on, whatever mustNotChangeFileName says.
            var folder = DownloadTaskService.CalcFilenameFormat2(Optional<PictureOptional>.Current.NormalOptional.DownloadOutputTemplate_Folder
                , true, frame.Name, out framename, m: vm, samerenamemap: samerenamemap);

            var savePath = Path.Combine(ddir, folder, filename);
            // 260 is the Windows MAX_PATH limit. Above it, the part of the path between the
            // containing directory and the last occurrence of the camera name is cut out. If the
            // camera name is not in the path, LastIndexOf gives -1 and Substring throws
            // ArgumentOutOfRangeException, which the catch below reports as a path too long.
            if (savePath.Length >= 260 && !string.IsNullOrEmpty(camera))
            {
                var camerapos = savePath.LastIndexOf(camera);
                try
                {
                    var dirlen = Path.GetDirectoryName(savePath).Length + 1;
                    savePath = savePath.Substring(0, dirlen) + savePath.Substring(camerapos);
                }
                catch (Exception ex) when (ex is PathTooLongException || ex is ArgumentOutOfRangeException)
                {
                    LoggerS.Info("路径过长：", savePath);
                    // Only a real download shows the notice, keyed "pathtolong", using the second
                    // entry of DownloadFrame.pathtoolongtips. Callers with onlyCalc get null with
                    // just the log entry.
                    if (!onlyCalc)
                    {
                        MsgBoxEx.ShowNotify(GetCurrentMainWindow(), "警告-下载失败", DownloadFrame.pathtoolongtips[1]
                           , BoxCategory.default_config, null, 0, -1, "pathtolong");
                    }
                    return null;
                }
            }
            // Final containment check against ddir. It rejects template output, such as ".."
            // segments, that would place the file outside the download directory.
            if (!IsUnderDir(savePath, ddir))
            {
                LoggerS.Info("下载路径超出下载目录：", savePath);
                return null;
            }
            return savePath;
        }

        /// <summary>
        /// Same steps as CalcSavePath, except the download directory is resolved and recorded only
        /// when dir is null. The result is then written back through ref, so later calls in the
        /// same batch reuse it and skip the map work. Mini tasks also get a fixed prefix on the
        /// file name, which CalcSavePath does not add.
        /// </summary>
        public static string CalcSavePathToDir(ref string dir, ITaskVM vm, RenderOutputFileModel frame, bool mustClientPath
            , bool mustNotChangeFileName, bool onlyCalc = false, Dictionary<string, int> samerenamemap = null)
        {
            string camera = vm.Camera;

            string framename;
            var filename = DownloadTaskService.CalcFilenameFormat2(Optional<PictureOptional>.Current.NormalOptional.DownloadOutputTemplate
                , !mustNotChangeFileName && Optional<PictureOptional>.Current.NormalOptional.DownloadChangeFileName
                , frame.Name, out framename, m: vm, samerenamemap: samerenamemap);
            if (filename == null)
            {
                return null;
            }


            // NewDownload starts with dir null, so only its first file chooses and records the
            // directory. A caller passing a non-null dir skips the maps entirely, and that dir is
            // used as given, not lowercased.
            if (dir == null)
            {
                string ddir = (mustClientPath ?
                        Optional<PictureOptional>.Current.NormalOptional.DownloadDir
                        : vm.DownloadDir).ToLower();
                LetHasTimeBlock(vm.CreateTime.GetDateTime());

                if (DownloadDirId2DirPath.ContainsKey(ddir))
                {
                    var dirId = DownloadDirId2DirPath[ddir];
                    if (!TaskId2DownloadDirId.ContainsKey(vm.Id) || TaskId2DownloadDirId[vm.Id] != dirId)
                    {
                        lock (Locker)
                        {
                            TaskId2DownloadDirId[vm.Id] = dirId;
                            SaveDownloadPath();
                        }
                    }
                }
                else
                {
                    lock (Locker)
                    {
                        long newid = 0;
                        newid = NextDirId++;

                        TaskId2DownloadDirId[vm.Id] = DownloadDirId2DirPath[ddir] = newid;
                        SaveDownloadPath();
                    }
                }
                dir = ddir;
            }

            var folder = DownloadTaskService.CalcFilenameFormat2(Optional<PictureOptional>.Current.NormalOptional.DownloadOutputTemplate_Folder
                , true, frame.Name, out framename, m: vm, samerenamemap: samerenamemap);
            // The prefix is added after the template has run, so it is not part of the names
            // passed through samerenamemap.
            if (vm.IsMini)
            {
                filename = "【样图】" + filename;
            }


            var savePath = Path.Combine(dir, folder, filename);
            if (savePath.Length >= 260 && !string.IsNullOrEmpty(camera))
            {
                var camerapos = savePath.LastIndexOf(camera);
                try
                {
                    var dirlen = Path.GetDirectoryName(savePath).Length + 1;
                    savePath = savePath.Substring(0, dirlen) + savePath.Substring(camerapos);
                }
                catch (Exception ex) when (ex is PathTooLongException || ex is ArgumentOutOfRangeException)
                {
                    LoggerS.Info("路径过长：", savePath);
                    if (!onlyCalc)
                    {
                        MsgBoxEx.ShowNotify(GetCurrentMainWindow(), "警告-下载失败", DownloadFrame.pathtoolongtips[1]
                           , BoxCategory.default_config, null, 0, -1, "pathtolong");
                    }
                    return null;
                }
            }
            // Checked against the passed dir, which after the first call is the lowercased
            // directory taken from the options or from the task.
            if (!IsUnderDir(savePath, dir))
            {
                LoggerS.Info("下载路径超出下载目录：", savePath);
                return null;
            }
            return savePath;
        }

        /// <summary>
        /// Separate file names keep the sandbox client's map apart from the online one.
        /// DownloadPathFile chooses between them on each access.
        /// </summary>
        const string DownloadPathFileOnline = "downloadpath.db";
        const string DownloadPathFileSandbox = "downloadpath_s.db";

        static string DownloadPathFile
        {
            get
            {
                if (GetApp(Application.Current).IsSandBox)
                {
                    return DownloadPathFileSandbox;
                }
                else
                {
                    return DownloadPathFileOnline;
                }
            }
        }

        /// <summary>
        /// Next id handed to a new directory. LoadMore sets it to 0 for a fresh map, or to the
        /// largest stored id plus 10.
        /// </summary>
        private static long NextDirId { get; set; }

        /// <summary>
        /// Serializes both maps into one JSON object (r1 is the directory map, r2 the task map) and
        /// overwrites the file in LocalAppData. Callers hold Locker. IO exceptions are not caught
        /// here and reach whoever called CalcSavePath or CalcSavePathToDir.
        /// </summary>
        private static void SaveDownloadPath()
        {
            using (var stream = new StreamWriter(Path.Combine(GetApp(Application.Current).LocalAppData, DownloadPathFile)))
            {
                stream.Write(JsonConvert.SerializeObject(new DownloadPathModel() { r1 = DownloadDirId2DirPath, r2 = TaskId2DownloadDirId }));
            }
        }

        /// <summary>
        /// MinDbHas starts at start-up time and stays above MinValue until the map is loaded, so
        /// the first call triggers a load. Every
        /// load sets it to MinValue, so the loop runs at most once per process and the argument
        /// itself is not used to narrow what is read.
        /// </summary>
        public static void LetHasTimeBlock(DateTime dt)
        {
            // An exception thrown by LoadMore outside its try, such as failing to open the file,
            // leaves MinDbHas unchanged and propagates out of this loop.
            while (MinDbHas != DateTime.MinValue)
            {
                lock (Locker)
                {
                    LoadMore(dt);
                }
            }
        }

        /// <summary>
        /// Looks up the directory a task was last saved to, loading the map first if needed. On
        /// success, downloadPath is set to that directory's lowercased key and true is returned;
        /// otherwise downloadPath keeps the value passed in.
        /// </summary>
        public static bool HasDownloadDirPath(ITaskVM vm, ref string downloadPath)
        {
            long dirid;
            LetHasTimeBlock(vm.CreateTime.GetDateTime());
            if (TaskId2DownloadDirId.TryGetValue(vm.Id, out dirid))
            {
                // Reverse lookup that scans every entry for the id. If several paths share the id,
                // the last one in enumeration order is taken.
                var v = DownloadDirId2DirPath.Where(it => it.Value == dirid).Select(it => it.Key);
                if (v.Count() > 0)
                {
                    downloadPath = v.Last();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the map file and replaces both dictionaries. A parse error, a null model, or an
        /// empty directory map (Max throws when there are no values) is caught and falls through to
        /// starting empty. The dt argument is not used.
        /// </summary>
        private static void LoadMore(DateTime dt)
        {
            var pathfile = Path.Combine(GetApp(Application.Current).LocalAppData, DownloadPathFile);
            if (File.Exists(pathfile))
            {
                using (var stream = new StreamReader(pathfile))
                {
                    try
                    {
                        var model = JsonConvert.DeserializeObject<DownloadPathModel>(stream.ReadToEnd());
                        DownloadDirId2DirPath = model.r1;
                        TaskId2DownloadDirId = model.r2;
                        MinDbHas = DateTime.MinValue;
                        // Example: stored ids 0, 1 and 3 give NextDirId 13, so new ids start above
                        // every stored one.
                        NextDirId = DownloadDirId2DirPath.Values.Max() + 10;
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Fallback for a missing or unreadable file. A file that failed to parse stays on disk
            // until the next SaveDownloadPath overwrites it.
            DownloadDirId2DirPath = new Dictionary<string, long>();
            TaskId2DownloadDirId = new Dictionary<long, long>();
            NextDirId = 0;
            MinDbHas = DateTime.MinValue;
        }
        #endregion





        public static void NewDownload(ITaskVM item, bool mustClientPath = false, bool mustNotChangeFilename = false
            , Action<string, List<string>> todownloadcallback = null, bool mustCheckHash = false, bool notip = false, bool canZip = false)
        {
            bool? isOverride;

            var user = GetApp(Application.Current)?.CurrentUser;
            if (user == null)
            {
                return;
            }
            bool isnoframe = false;
            string nf;
            // Only a no_frames value of exactly "true" limits the batch to .psd files; it also
            // rules out the zip route.
            item.Properties.TryGetValue("no_frames", out nf);
            if (nf == "true")
            {
                isnoframe = true;
            }
            // A task owned by someone else is downloaded with the owner id as the sub-user id; the
            // user's own tasks pass null.
            long? subid = item.Owner == user.Id ? null : (long?)item.Owner;
            isOverride = null;
            if (notip)
            {
                isOverride = true;
            }

            DownloadFrame.RemoveTaskComplatedCount(item.Id);

            List<DownloadTempModel> toDownloadList = new List<DownloadTempModel>();
            // Case-insensitive and shared by every frame of this task, so the file name template
            // treats names that differ only in case as one key.
            Dictionary<string, int> samerenamemap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string ddir = null;
            // DownloadCate 1 or 2 marks the first kept file as the main image, and 2 also stops
            // after that file. Example: with 2 and files a.psd then b.png, only a.psd is
            // considered.
            int downloadcate = Optional<PictureOptional>.Current.NormalOptional.DownloadCate;
            bool isfirstfile = true;

            // Duplicates by RenderOutputCompare are dropped first. The no_frames filter runs
            // before the first-file logic, so under that filter the first .psd becomes the main
            // image.
            foreach (var frame in item.FileList.Distinct(new RenderOutputCompare()))
            {
                bool isMainImage = false;
                if (isnoframe && !frame.Name.EndsWith(".psd", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!isfirstfile && downloadcate == 2)
                {
                    break;
                }
                if (isfirstfile)
                {
                    if (downloadcate == 1 || downloadcate == 2)
                    {
                        isMainImage = true;
                    }
                    isfirstfile = false;
                }
                // ddir is null on the first pass and is filled in by CalcSavePathToDir. A null
                // savePath drops the file without any message here.
                string savePath = CalcSavePathToDir(ref ddir, item, frame, mustClientPath, mustNotChangeFilename, samerenamemap: samerenamemap);

                if (savePath != null)
                {
                    // isOverride starts null, so an existing file opens the overwrite prompt: the
                    // overwrite handler adds that file and sets isOverride true, and cancel sets
                    // it false. Existing files met while it already has a value are added only if
                    // it is true; files that do not exist are always added.
                    if (File.Exists(savePath))
                    {
                        if (!isOverride.HasValue)
                        {
                            MsgBoxEx.ShowMsg(GetCurrentMainWindow(), OverrideFileTipText, null
                                   , new List<MsgHandler> {
                                        new MsgHandler(OverrideBtnContent, () => {
                                            isOverride = true;
                                            toDownloadList.Add(new DownloadTempModel { Frame = frame, SavePath = savePath, IsMainImage = isMainImage, TaskName = item.TaskName });

                                        }),
                                        new MsgHandler(CancelBtnContent, () => {isOverride = false;})});
                        }
                        else if (isOverride == true)
                        {
                            toDownloadList.Add(new DownloadTempModel { Frame = frame, SavePath = savePath, IsMainImage = isMainImage, TaskName = item.TaskName });
                        }
                    }
                    else
                    {
                        toDownloadList.Add(new DownloadTempModel { Frame = frame, SavePath = savePath, IsMainImage = isMainImage, TaskName = item.TaskName });
                    }
                }
            }

            if (toDownloadList.Count > 0)
            {
                // Two files resolving to the same save path would overwrite each other, so the
                // whole batch is abandoned. SavePath is grouped with the default case-sensitive
                // string comparison.
                if (toDownloadList.GroupBy(m => m.SavePath).Count() != toDownloadList.Count)
                {
                    LoggerS.LogFastV(Logger.Error, "task download file filename has same, TaskId:", item.Id.ToString());
                    // With renaming on, the user can turn it off for good (the option is saved and
                    // the download retried), turn it off for this run only (retry with
                    // mustNotChangeFilename true), or cancel. Each retry passes only the first
                    // three arguments, so the callback, hash, notip and zip arguments take their
                    // defaults.
                    if (Optional<PictureOptional>.Current.NormalOptional.DownloadChangeFileName)
                    {
                        MsgBoxEx.ShowMsg(GetCurrentMainWindow(), "格式化文件名出错，是否关闭格式化下载文件名?"
                            , "提示", new List<MsgHandler> {
                                new MsgHandler("关闭", () =>{
                                    var optional = Optional<PictureOptional>.Current.CopyEditObject();
                                    optional.NormalOptional.DownloadChangeFileName = false;
                                    optional.SaveToCurrent();

                                    NewDownload(item, mustClientPath, mustNotChangeFilename);
                                }),
                                new MsgHandler("本次关闭", () =>{
                                    NewDownload(item, mustClientPath, true);
                                }),
                                new MsgHandler("取消下载", null)
                            }
                            , callback: m => m.Cate = BoxCategory.default_config);
                        return;
                    }
                    else
                    {
                        MsgBoxEx.ShowMsg(GetCurrentMainWindow(), "下载文件名出错，请联系客服");
                        return;
                    }
                }
                // The callback gets the resolved directory and every planned path, and only when
                // GetBlance returns zero or more. It runs before any transfer starts.
                if (GetApp(Application.Current).GetBlance() >= 0 && todownloadcallback != null)
                {
                    todownloadcallback(ddir, toDownloadList.Select(m => m.SavePath).ToList());
                }

                // Zip route: one transfer downloads the whole archive to a temporary folder, and
                // its completion handler extracts and moves each planned file. The single-file
                // transfers below are then skipped.
                if (canZip && item.OutputZipFile != null && !isnoframe)
                {
                    LoggerS.LogFastV(Logger.Info, "task do download zip begin:", item.ShowId, JsonConvert.SerializeObject(toDownloadList));

                    var zipDir = Path.Combine(GetApp(Application.Current).LocalAppData, "ZipOutDownload");
                    if (!Directory.Exists(zipDir))
                    {
                        Directory.CreateDirectory(zipDir);
                    }
                    // A millisecond timestamp keeps archive and folder names apart across repeated
                    // downloads of the same task, giving names shaped like
                    // {ShowId}_MMddHHmmssfff.7z.
                    var date = DateTime.Now.ToString("MMddHHmmssfff");
                    var filename = Path.Combine(zipDir, item.ShowId + "_" + date + ".7z");
                    // Sent as taskCate 1 and not as a main image. On error, FileDelete removes the
                    // archive, its .dl partial file and any extraction folder.
                    CreateDownloadTaskImpl(item.TaskName, item.OutputZipFile.Name, item.OutputZipFile.Size, filename, item.Id, item.ShowId, subid
                        , item.DataCenter, (r) =>
                        {
                            LoggerS.LogFastV(Logger.Info, "task do download zip faild:", item.ShowId, JsonConvert.SerializeObject(toDownloadList));
                            FileDelete(filename, "error:" + r?.GetErrorCode());
                        }, item.Server, mustCheckHash, 1, false, () =>
                        {
                            LoggerS.LogFastV(Logger.Info, "task do download zip complated thread begin:", item.ShowId, JsonConvert.SerializeObject(toDownloadList));
                            // Extraction and moving run on a background thread, so the transfer's
                            // status handler returns at once. IsBackground means the process can
                            // exit without waiting for this thread.
                            new Thread(() =>
                            {
                                LoggerS.LogFastV(Logger.Info, "task do download zip:", item.ShowId, JsonConvert.SerializeObject(toDownloadList));
                                ExtractingStatusChanged?.Invoke(null, new ExtractingStatusChangedEventArgs { TaskId = item.Id, IsExtracting = true });
                                var unzipDir = Path.Combine(zipDir, item.ShowId + "_" + date);
                                Process p = new Process();
                                p.StartInfo.CreateNoWindow = true;
                                p.StartInfo.UseShellExecute = false;
                                p.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z", "7z.exe");
                                // "x" extracts with full paths into unzipDir, which is the archive name
                                // without the ".7z" extension (ShowId_date), so FileDelete can
                                // remove it by trimming the extension.
                                p.StartInfo.Arguments = $"x \"{filename}\" -o\"{unzipDir}\"";
                                p.Start();
                                // 7z's exit code is only logged. Whether extraction worked is
                                // judged per file below, by File.Exists.
                                p.WaitForExit();
                                int start = -1;
                                if (Directory.Exists(unzipDir))
                                {
                                    LoggerS.LogFastV(Logger.Info, "task unzip complated:", item.ShowId, JsonConvert.SerializeObject(Directory.GetFiles(unzipDir)));
                                }
                                else
                                {
                                    LoggerS.LogFastV(Logger.Info, "task unzip complated:", item.ShowId, p.ExitCode);
                                }
                                bool error = false;
                                foreach (var frame in toDownloadList)
                                {
                                    if (start == -1)
                                    {
                                        // The offset is computed from the first file and reused
                                        // for all files. It is the slash right after the first
                                        // "frames" in the server name, found by searching from the
                                        // index of "frames" plus 5. Example: "t/frames/cam/1.png"
                                        // gives 8, so the file is looked up as unzipDir +
                                        // "\cam\1.png".
                                        start = frame.Frame.Name.IndexOf('/', frame.Frame.Name.IndexOf("frames", StringComparison.OrdinalIgnoreCase) + 5);
                                    }
                                    var path = unzipDir + frame.Frame.Name.Substring(start).Replace('/', '\\');
                                    // Files missing from the archive, or resolving outside
                                    // unzipDir, are skipped silently. An existing target that
                                    // cannot be deleted also causes the file to be skipped.
                                    if (IsUnderDir(path, unzipDir) && File.Exists(path))
                                    {
                                        if (File.Exists(frame.SavePath))
                                        {
                                            try
                                            {
                                                File.Delete(frame.SavePath);
                                            }
                                            catch (Exception)
                                            {
                                                continue;
                                            }
                                        }
                                        LoggerS.LogFastV(Logger.Info, "unzip file:", path, frame.SavePath);
                                        // The move is retried only after an out-of-space
                                        // IOException, recognized by its message text, when the
                                        // user answers Yes; every other outcome ends the loop for
                                        // this file. Missing target folders are created on each
                                        // attempt.
                                        while (true)
                                        {
                                            try
                                            {
                                                var framepath = Path.GetDirectoryName(frame.SavePath);
                                                if (!Directory.Exists(framepath))
                                                {
                                                    Directory.CreateDirectory(framepath);
                                                }
                                                File.Move(path, frame.SavePath);
                                                break;
                                            }
                                            catch (IOException ex)
                                            {
                                                LoggerS.LogFastV(Logger.Info, "unzip move file ex:", ex.ToString());
                                                if (ex.Message.Contains("空间不足"))
                                                {
                                                    if (!error && MessageBox.Show(Path.GetPathRoot(frame.SavePath) + "磁盘空间不足, 建议手动清理后点击`是`，不再继续请选择`否`", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                                    {
                                                        continue;
                                                    }
                                                    // Once the user declines, error stays true, and
                                                    // later out-of-space failures are given up without
                                                    // asking again.
                                                    error = true;
                                                }
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Non-IO exceptions are logged and end the attempt
                                                // for this file.
                                                LoggerS.LogFastV(Logger.Info, "unzip move file ex:", ex.ToString());
                                                break;
                                            }
                                        }
                                    }
                                }
                                ExtractingStatusChanged?.Invoke(null, new ExtractingStatusChangedEventArgs { TaskId = item.Id, IsExtracting = false });
                                // Removes the archive, its .dl file and the extraction folder,
                                // including any extracted files that were not moved.
                                FileDelete(filename, "complate");
                            })
                            { IsBackground = true }.Start();
                        });
                    return;
                }

                foreach (var item2 in toDownloadList)
                {
                    CreateDownloadTask(item2.TaskName, item2.Frame, item2.SavePath, item.Id, item.ShowId, subid, item.DataCenter, null, item.Server, mustCheckHash);
                }
            }
        }

        /// <summary>
        /// Cleanup helper for the zip route. Any exception is logged with the type label and
        /// swallowed, so a failed delete skips the remaining deletes.
        /// </summary>
        private static void FileDelete(string filename, string type)
        {
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                if (File.Exists(filename + ".dl"))
                {
                    File.Delete(filename + ".dl");
                }
                // Drops the last three characters, turning "...\{ShowId}_{date}.7z" into the
                // extraction folder "{ShowId}_{date}".
                var unzipDir = filename.Substring(0, filename.Length - 3);
                if (Directory.Exists(unzipDir))
                {
                    Directory.Delete(unzipDir, true);
                }
            }
            catch (Exception)
            {
                LoggerS.LogFormatV(Logger.Info, "zip file delete error:", type, filename);
            }
        }

        /// <summary>
        /// Containment check used before each save or move. Both paths are made absolute, which
        /// resolves ".." and relative parts, and the root gets exactly one trailing separator so
        /// that "C:\dl" does not accept "C:\dl2\a.png". An empty dir means the current directory;
        /// PathTooLongException gives false, and other exceptions from GetFullPath propagate.
        /// </summary>
        private static bool IsUnderDir(string path, string dir)
        {
            try
            {
                var root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir).TrimEnd(PathSeparators) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads each output of an AI task into saveDir\ShowId, keeping only the file name
        /// after the last slash or backslash of the server path. Outputs that would land outside
        /// saveDir are skipped. Transfers use taskCate 2, size 0, no sub-user, server 0 and no
        /// error handler.
        /// </summary>
        public static void NewDownloadAiExtend(IAiTaskVM item, string saveDir)
        {
            DownloadFrame.RemoveAiTaskComplatedCount(item.Id);
            foreach (var output in item.Output)
            {
                var fileName = output;
                var start = output.LastIndexOfAny(PathSeparators);
                if (start != -1)
                {
                    fileName = output.Substring(start + 1);
                }
                var savePath = Path.Combine(saveDir, item.ShowId, fileName);
                if (!IsUnderDir(savePath, saveDir))
                {
                    continue;
                }

                CreateDownloadTaskImpl(item.FileName, output, 0, savePath, item.Id, item.ShowId, default, item.DataCenter
                    , null, 0, false, 2);
            }
        }


        /// <summary>
        /// Public entry for one render output file. The server name and size come from frame, and
        /// the transfer uses taskCate 1 with no completion action.
        /// </summary>
        public static void CreateDownloadTask(string taskname, RenderOutputFileModel frame, string savePath, long taskId, string taskShowId, long? subId, int? dc, Action<IApiResultBasic> errorAction, int server = 0, bool mustCheckHash = false, bool isMainImage = false)
        {
            CreateDownloadTaskImpl(taskname, frame.Name, frame.Size, savePath, taskId, taskShowId, subId, dc, errorAction, server, mustCheckHash, 1, isMainImage);
        }

        /// <summary>
        /// Builds a DownloadFrame, wires its status events and starts it. taskCate becomes
        /// DownloadCate: NewDownload and CreateDownloadTask pass 1, NewDownloadAiExtend passes 2.
        /// </summary>
        private static void CreateDownloadTaskImpl(string taskname, string name, long filesize, string savePath, long taskId, string taskShowId
            , long? subId, int? dc, Action<IApiResultBasic> errorAction, int server, bool mustCheckHash, int taskCate, bool isMainImage = false, Action complateAction = null)
        {
            // A data center of 0 is stored as 1. Null stays null and counts as 1 only for the hash
            // check below.
            DownloadFrame transferItem = new DownloadFrame
            {
                TransferEngine = Optional<PictureOptional>.Current.NormalOptional.DownloadEngine,
                DownloadCate = taskCate,
                Server = server,
                IsMainImage = isMainImage,
                TaskShow = taskShowId,
                ShowIdList = new List<string> { taskShowId },
                TaskIdList = new List<long> { taskId },
                SubuserId = subId,

                DataCenter = dc == 0 ? 1 : dc,
                MustCheckHash = mustCheckHash,
            };

            // Hash checking is turned on when the data center requires it, even if the caller
            // passed false.
            if (!mustCheckHash && DownloadTaskService.MustDownloadHash(transferItem.DataCenter.GetValueOrDefault(1)))
            {
                transferItem.MustCheckHash = true;
            }

            transferItem.TaskName = taskname;
            transferItem.Filename = savePath;
            transferItem.ServerFilename = name;
            transferItem.FileSize = filesize;
            // On error, errorAction is called with null rather than an API result, so handlers
            // must accept null. On completion, complateAction runs, which on the zip route starts
            // extraction. Handlers are attached before Start.
            transferItem.StatusChanged += (ss, ee) =>
            {
                if (((DownloadFrame)ss).Status == TransferStatus.Error)
                {
                    errorAction?.Invoke(null);
                }
                if (((DownloadFrame)ss).Status == TransferStatus.Complated)
                {
                    complateAction?.Invoke();
                }
            };
            transferItem.Start();
        }

        #region internal
        /// <summary>
        /// One planned file of a NewDownload batch: the output entry, its resolved save path, the
        /// main-image flag and the task name.
        /// </summary>
        class DownloadTempModel
        {
            public RenderOutputFileModel Frame { get; set; }
            public string SavePath { get; set; }
            public bool IsMainImage { get; set; }
            public string TaskName { get; set; }
        }
        #endregion
    }
}
