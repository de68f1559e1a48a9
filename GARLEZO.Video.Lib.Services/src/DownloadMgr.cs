/*
 * Builds local save paths for rendered frame files and starts their downloads, tracking which
 * files of each frame are still in flight. Task details are fetched from the web API per task id
 * and cached in TaskOutputFileNameMap, and MakeSaveDir and MakeSavePath derive the target folder
 * and file name from them. DoDownloadFrame walks a frame's file list, asks about overwriting
 * existing files, and hands each file to NewDownload. NewDownload records the file in
 * DownloadingMap before starting a DownloadFrame. When a transfer completes, errors or pauses,
 * DoDownloadComplate takes the file out of that map, may mark the frame downloaded on the server
 * once no files remain, and can add a local notification.
 */
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Models;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace GARLEZO.Video.Lib.Services
{
    public class DownloadMgr
    {
        /// <summary>
        /// Lazily filled cache for the localized overwrite prompt: the getter loads it from
        /// LanguageS on first use, and setting null or an empty string makes the next get load it
        /// again.
        /// </summary>
        private static string private_OverrideFileTipText = null;
        public static string OverrideFileTipText
        {
            get
            {
                if (string.IsNullOrEmpty(private_OverrideFileTipText))
                {
                    private_OverrideFileTipText = LanguageS.GetConstText("DownloadMgr.OverrideFileTipText");
                }
                return private_OverrideFileTipText;
            }
            set
            {
                private_OverrideFileTipText = value;
            }
        }

        /// <summary>
        /// Same lazy localized cache as the prompt text above, used as the caption of the overwrite
        /// button.
        /// </summary>
        private static string private_OverrideBtnContent = null;

        public static string OverrideBtnContent
        {
            get
            {
                if (string.IsNullOrEmpty(private_OverrideBtnContent))
                {
                    private_OverrideBtnContent = LanguageS.GetConstText("DownloadMgr.OverrideBtnContent");
                }
                return private_OverrideBtnContent;
            }
            set
            {
                private_OverrideBtnContent = value;
            }
        }

        /// <summary>
        /// Same lazy localized cache, used as the caption of the button that declines overwriting.
        /// </summary>
        private static string private_CancelBtnContent = null;

        public static string CancelBtnContent
        {
            get
            {
                if (string.IsNullOrEmpty(private_CancelBtnContent))
                {
                    private_CancelBtnContent = LanguageS.GetConstText("DownloadMgr.CancelBtnContent");
                }
                return private_CancelBtnContent;
            }
            set
            {
                private_CancelBtnContent = value;
            }
        }

        /// <summary>
        /// Frame id to the set of server file names of that frame being downloaded; NewDownload
        /// adds entries, DoDownloadComplate removes them and drops the key when the set empties,
        /// both while locking this dictionary.
        /// </summary>
        public static Dictionary<long, HashSet<string>> DownloadingMap = new Dictionary<long, HashSet<string>>();
        /// <summary>
        /// Task id to cached task details, written by GetTaskSimpleInfo under a lock and read back
        /// on later calls for the same id.
        /// </summary>
        public static Dictionary<long, TaskSimpleInfoModel> TaskOutputFileNameMap = new Dictionary<long, TaskSimpleInfoModel>();

        /// <summary>
        /// With null props the model gets no Properties, OutputFilename or OutputFileExt. Otherwise
        /// "rendoutputfilename" is split into name and extension, e.g. "out/beauty.exr" gives
        /// "beauty" and ".exr".
        /// </summary>
        public static TaskSimpleInfoModel Make(long id, Dictionary<string, string> props, long createTime,
            int index, string ownerName, long ownerId, string taskName, string camera, string take, string layer, string showid)
        {
            if (props == null)
            {
                return new TaskSimpleInfoModel
                {
                    Id = id,
                    ShowId = showid,
                    OwnerName = ownerName,
                    OwnerId = ownerId,
                    TaskName = taskName,
                    CreateTime = createTime,
                    Camera = camera,
                    Take = take,
                    Layer = layer,
                    Properties = null,
                };
            }
            string fname = null;
            string ext = null;
            // Without that key both output fields stay null, so MakeSavePath keeps raw file names
            // and GetMainFileName returns -1.
            if (props.ContainsKey("rendoutputfilename"))
            {
                fname = (System.IO.Path.GetFileNameWithoutExtension(props["rendoutputfilename"]));
                ext = System.IO.Path.GetExtension(props["rendoutputfilename"]);
            }
            return new TaskSimpleInfoModel
            {
                Id = id,
                TaskName = taskName,
                OutputFilename = fname,
                OutputFileExt = ext,
                ShowId = showid,
                OwnerName = ownerName,
                OwnerId = ownerId,
                Properties = props,
                CreateTime = createTime,
                Camera = camera,
                Take = take,
                Layer = layer,
            };
        }

        /// <summary>
        /// Returns the cached entry when present; otherwise asks the server for this single task
        /// and caches only a usable answer.
        /// </summary>
        public static async Task<TaskSimpleInfoModel> GetTaskSimpleInfo(long taskId)
        {
            TaskSimpleInfoModel simple = null;
            if (!TaskOutputFileNameMap.ContainsKey(taskId))
            {
                GetSimpleTaskListItem item = new GetSimpleTaskListItem();
                item.SendData = new List<long>() { taskId };
                bool deleted = false;
                // Error code 8 is treated as a deleted task: the method returns null and caches
                // nothing, so a later call queries the server again.
                item.Errored += (s, e) =>
                {
                    if (e.ResultData.Code == 8)
                    {
                        deleted = true;
                    }
                };
                ApiResultBasic<List<RenderTaskModel>> result = await item.StartAsync();
                if (deleted)
                {
                    return simple;
                }
                // Only the first item of a successful, non-empty result is used; any other outcome
                // returns null without caching.
                if (result.Code == 0 && result.Data.Count > 0)
                {
                    var m = result.Data[0];
                    simple = Make(m.ID, m.Properties, m.CreateTime, m.CreateDayIndex, m.OwnerName, m.owner, m.Name, m.Camera, m.Take, m.Layer, m.ShowId);
                    lock (TaskOutputFileNameMap)
                    {
                        TaskOutputFileNameMap[m.ID] = simple;
                    }
                }
            }
            else
            {
                simple = TaskOutputFileNameMap[taskId];
            }
            return simple;
        }

        public static async Task<string> GetShowId(long taskId)
        {
            var simple = await GetTaskSimpleInfo(taskId);
            if (simple == null)
            {
                return null;
            }
            return simple.ShowId;
        }

        public static string MakeSaveDir(TaskSimpleInfoModel simple, bool appendTaskName = true)
        {
            var user = Application.Current.GetApp()?.CurrentUser;
            if (simple == null || user == null)
            {
                return null;
            }
            var basePath = System.IO.Path.Combine(Optional<VideoOptional>.Current.NormalOptionalItem.DownloadDir, user.Username);
            if (user.Id != simple.OwnerId)
            {
                basePath = System.IO.Path.Combine(basePath, simple.OwnerName);
            }
            if (appendTaskName)
            {
                return System.IO.Path.Combine(basePath, simple.ShowId+"-" + simple.TaskName + DownloadTaskService.GetDownloadTaskFolderExName());
            }
            return System.IO.Path.Combine(basePath, simple.ShowId + DownloadTaskService.GetDownloadTaskFolderExName());
        }

        public static async Task<string> MakeSaveDir(long taskId, bool appendTaskName = true)
        {
            return MakeSaveDir(await GetTaskSimpleInfo(taskId), appendTaskName);
        }

        /// <summary>
        /// Null or empty lists give false. Otherwise true when the comparer finds two entries
        /// sharing the same last path segment, e.g. "a/f.exr" and "b/f.exr", because Distinct then
        /// yields fewer items than the list holds.
        /// </summary>
        public static bool HasMultiSameFilename(List<FrameFileModel> fs)
        {
            if (fs == null || fs.Count == 0)
            {
                return false;
            }
            int count = fs.Distinct(new FrameFileModelComparer()).Count();
            if (fs.Count == count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the local path for one frame file. It returns null when the save folder cannot
        /// be built, when renaming fails, or when any exception is thrown; exceptions are logged
        /// first.
        /// </summary>
        public static async Task<string> MakeSavePath(long taskid, int frameIndex, string framename, bool hasMultiSameFilename, bool appendTaskName = true, Dictionary<string, int> samerenamemap = null)
        {
            try
            {
                var simple = await GetTaskSimpleInfo(taskid);
                var savedir = MakeSaveDir(simple, appendTaskName);
                if (savedir == null)
                {
                    return null;
                }
                string savefname = framename;
                // Backslashes become '/' so the LastIndexOf calls below also find Windows-style
                // separators.
                framename = framename.Replace('\\', '/');
                // With renaming on, the file name comes from the template. The out value savepath,
                // when set, adds a subfolder under savedir.
                if (Optional<VideoOptional>.Current.NormalOptionalItem.IsRechangeName)
                {
                    string savepath = null;
                    savefname = DownloadTaskService.CalcFilenameFormat2("<?IsGamma><RawFileName></IsGamma><?!IsGamma><TaskName>_<OutputName>_<ShowId><?Channel>[_<Channel>]</Channel>_<Index:D4></IsGamma><?SameFilenameCount>-<SameFilenameCount></SameFilenameCount><Ext>",
                        true, framename, out savepath, frameIndex, simple, samerenamemap);
                    if (savefname == null)
                    {
                        return null;
                    }
                    if (savepath != null)
                    {
                        savedir = System.IO.Path.Combine(savedir, savepath);
                    }
                }
                else
                {
                    // Without duplicates only the last segment is kept. With duplicates the parent
                    // folder is prefixed to keep names apart, e.g. "x/pass1/f.exr" becomes
                    // "pass1_f.exr".
                    var i = framename.LastIndexOf('/');
                    if (i != -1)
                    {
                        if (hasMultiSameFilename)
                        {
                            var j = framename.LastIndexOf('/', i - 1);
                            savefname = framename.Substring(j + 1).Replace('/', '_');
                        }
                        else
                        {
                            framename = framename.Substring(i + 1);
                            savefname = framename;
                        }
                    }
                    // When the task's output name is unknown, the file goes straight into the task
                    // folder.
                    if (string.IsNullOrEmpty(simple.OutputFilename) || string.IsNullOrEmpty(simple.OutputFileExt))
                    {
                        return System.IO.Path.Combine(savedir, savefname);
                    }
                    // A main output file is the output name plus four characters plus the
                    // extension. With output "beauty.exr", "beauty0001.exr" has 6+4+4=14
                    // characters and stays in savedir. Any other file is moved into its own
                    // subfolder below.
                    if (savefname.Length != (simple.OutputFilename.Length + 4 + simple.OutputFileExt.Length) || !(savefname.StartsWith(simple.OutputFilename) && savefname.EndsWith(simple.OutputFileExt)))
                    {
                        // The output-name prefix and one following underscore are stripped, so
                        // "beauty_diffuse0001.exr" becomes "diffuse0001.exr".
                        if (savefname.StartsWith(simple.OutputFilename))
                        {
                            savefname = savefname.Substring(simple.OutputFilename.Length);
                            if (savefname.StartsWith("_"))
                            {
                                savefname = savefname.Substring(1);
                            }
                        }
                        // The subfolder name drops the last 8 characters, 4 for the frame number
                        // and 4 for an extension like ".exr". "diffuse0001.exr" (15) gives
                        // "diffuse", and names under 8 characters give an empty part that leaves
                        // savedir unchanged.
                        savedir = System.IO.Path.Combine(savedir, savefname.Substring(0, Math.Max(0, savefname.Length - 4 - 4)));///4为占位长度
                        // A leftover "." segment is climbed out of, so such files land in the
                        // parent folder instead of a "." entry.
                        while (System.IO.Path.GetFileName(savedir) == ".")
                        {
                            savedir = System.IO.Path.GetDirectoryName(savedir);
                        }
                    }
                }
                return System.IO.Path.Combine(savedir, savefname);
            }
            catch (Exception ex)
            {
                ex.LogError(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Registers the file in DownloadingMap first. The same file name of the same frame already
        /// being downloaded makes this call return without starting another transfer.
        /// </summary>
        public static void NewDownload(string filename, long frameId, long taskId, string savePath, long fileSize, long owner, string showId, int dc, bool setDownloaded = true, Action<long> completeCallback = null, int server = 0)
        {
            lock (DownloadingMap)
            {
                if (DownloadingMap.ContainsKey(frameId))
                {
                    if (DownloadingMap[frameId].Contains(filename))
                    {
                        return;
                    }
                    else
                    {
                        DownloadingMap[frameId].Add(filename);
                    }
                }
                else
                {
                    DownloadingMap[frameId] = new HashSet<string>() { filename };
                }
            }
            var user = Application.Current.GetApp()?.CurrentUser;
            if (user == null)
            {
                return;
            }
            long? subuserId = null;
            // Downloading another user's frame passes that owner as SubuserId and never marks the
            // frame downloaded, whatever the caller asked.
            if (user.Id != owner)
            {
                subuserId = owner;
                setDownloaded = false;
            }
            // A data center value of 0 is sent as 1. The local path goes to Filename and the
            // server-side name to ServerFilename.
            DownloadFrame frameItem = new DownloadFrame
            {
                TaskShow = showId,
                Server = server,
                DataCenter = dc == 0 ? 1 : dc,
                FileSize = fileSize,
                Filename = savePath,
                FrameId = frameId,
                TaskShowId = showId,
                SetDownload = setDownloaded,
                TaskIdList = new List<long> { taskId },
                SubuserId = subuserId,
                ServerFilename = filename,
                UserId = owner,
            };
            // The shared handler does the map bookkeeping. The optional callback gets the frame id
            // only when the status turns Complated.
            frameItem.StatusChanged += DownloadFrame_StatusChanged;
            if (completeCallback != null)
            {
                frameItem.StatusChanged += (ss, ee) =>
                {
                    if (frameItem.Status == TransferStatus.Complated)
                    {
                        completeCallback(frameId);
                    }
                };
            }
            frameItem.Start();
        }

        /// <summary>
        /// Paused and Errored count as finished for bookkeeping, so the file can be requested
        /// again. Only Complated may mark the frame downloaded (when SetDownload is set) and add a
        /// notification.
        /// </summary>
        private static void DownloadFrame_StatusChanged(object sender, EventArgs e)
        {
            var d = (DownloadFrame)sender;
            if (d.Status == TransferStatus.Complated || d.Status == TransferStatus.Errored || d.Status == TransferStatus.Paused)
            {
                bool done = d.Status == TransferStatus.Complated;
                DoDownloadComplate(d.FrameId, d.ServerFilename, done && d.SetDownload, d.TaskShowId, done);
            }
        }
        /// <summary>
        /// The item's Tag carries the boolean that decides whether the frame is marked downloaded
        /// once all its files are done.
        /// </summary>
        private static void FrameItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            var frameItem = (DownloadFrameItem)sender;
            DoDownloadComplate(frameItem.FrameId, frameItem.FName, (bool)frameItem.Tag, frameItem.TaskShowId);
        }

        /// <summary>
        /// Codes 404, -10 and -1 release the file from DownloadingMap without a notification. -10
        /// and -1 also show the localized disk-space or balance message, and any other code leaves
        /// the map as it was.
        /// </summary>
        private static void FrameItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            string customMsg = null;
            var frameItem = (DownloadFrameItem)sender;
            if (e.ResultData.Code == 404)
            {
                DoDownloadComplate(frameItem.FrameId, frameItem.FName, (bool)frameItem.Tag, frameItem.TaskShowId, false);
            }
            else if (e.ResultData.Code == -10)
            {
                DoDownloadComplate(frameItem.FrameId, frameItem.FName, (bool)frameItem.Tag, frameItem.TaskShowId, false);
                customMsg = "DownloadMgr.DiskNotEnough";
            }
            else if (e.ResultData.Code == -1)
            {
                DoDownloadComplate(frameItem.FrameId, frameItem.FName, (bool)frameItem.Tag, frameItem.TaskShowId, false);
                customMsg = "DownloadMgr.BalanceNotEnough";
            }
            if (customMsg != null)
            {
                SingleMsgBox.Show(customMsg, LanguageS.GetConstText(customMsg));
            }
        }

        /// <summary>
        /// Returns the index of the first file in the frame whose name is the output name plus four
        /// characters plus the extension, or -1 when none matches or the task's output name or
        /// extension is unknown. With output "beauty.exr", "r/beauty0042.exr" matches.
        /// </summary>
        public static async Task<int> GetMainFileName(long taskId, IFrameVM vm)
        {
            var simple = await GetTaskSimpleInfo(taskId);
            if (simple == null || simple.OutputFileExt == null || simple.OutputFilename == null)
            {
                return -1;
            }
            for (var i = 0; i < vm.FileList.Count; i++)
            {
                string fname = System.IO.Path.GetFileName(vm.FileList[i].Name);
                if (fname.Length == (simple.OutputFileExt.Length + 4 + simple.OutputFilename.Length) 
                    && fname.StartsWith(simple.OutputFilename) && fname.EndsWith(simple.OutputFileExt))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// An unknown frame id changes nothing in the map. The server is told the frame is
        /// downloaded only when the last pending file of that frame is removed and setDownloaded is
        /// true.
        /// </summary>
        private static void DoDownloadComplate(long frameId, string fName, bool setDownloaded, string showid, bool isAddNotify = true)
        {
            lock (DownloadingMap)
            {
                if (DownloadingMap.ContainsKey(frameId))
                {
                    var set = DownloadingMap[frameId];
                    if (set.Contains(fName))
                    {
                        set.Remove(fName);
                    }
                    if (set.Count == 0)
                    {
                        DownloadingMap.Remove(frameId);
                        if (setDownloaded)
                        {
                            var setItem = new SetFrameDownloadedItem();
                            setItem.SendData = new List<long> { frameId };
                            setItem.Start();
                        }
                    }
                }
            }
            // Runs outside the lock and on every call with isAddNotify true, so a frame with
            // several files adds one notification per completed file.
            if (isAddNotify)
            {
                Logger.Info.LogFastV("download new notify 1", showid);
                var notify = new Basic.Models.LocalStorage.NotifyModel
                {
                    Type = (int)Basic.Models.LocalStorage.NotifyType.Taskdownloadnotification,
                    Content = string.Format(LanguageS.GetConstText("NotifyList.TaskDownloadCompleteFormat"), showid),
                    AddTime = DateTimeEx.GetServerTime(DateTime.Now)
                };
                Basic.LocalStorage.AddNotify(notify);
            }
        }

        /// <summary>
        /// isOverride is three-state: null means not yet answered, true downloads every later
        /// existing file again, and false skips them.
        /// </summary>
        public static async void DoDownloadFrame(IFrameVM vm, IRenderTaskVM task, long owner, bool appendTaskName = true)
        {
            bool? isOverride = null;
            var hasSameFilename = HasMultiSameFilename(vm.FileList);
            foreach (var frame in vm.FileList)
            {
                string savePath = await MakeSavePath(task.Id, vm.FrameIndex, frame.Name, hasSameFilename, appendTaskName);
                if (savePath != null)
                {
                    // This call finds the task details already cached, because MakeSavePath just
                    // fetched them for the same task id.
                    string taskShowId = await GetShowId(task.Id);
                    if (File.Exists(savePath))
                    {
                        if (isOverride == null)
                        {
                            // The overwrite button starts the download for the file that raised
                            // the prompt and records the answer for later files; the cancel button
                            // only records the refusal.
                            System.MsgBoxEx.ShowMsg(0, OverrideFileTipText, null, new List<MsgHandler>
                            {
                                new MsgHandler(OverrideBtnContent, () =>
                                {
                                        NewDownload(frame.Name, vm.Id, vm.TaskId, savePath, frame.Size, owner, taskShowId, vm.DataCenter, server: vm.Server);
                                        isOverride = true;
                                }),
                                new MsgHandler(CancelBtnContent, () => 
                                {
                                     isOverride = false;
                                })
                            });
                        }
                        else if (isOverride == true)
                        {
                            NewDownload(frame.Name, vm.Id, vm.TaskId, savePath, frame.Size, owner, taskShowId, vm.DataCenter, server: vm.Server);
                        }
                    }
                    else
                    {
                        NewDownload(frame.Name, vm.Id, vm.TaskId, savePath, frame.Size, owner, taskShowId, vm.DataCenter, server: vm.Server);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Task details kept per task id: output name and extension, owner, ShowId and naming fields
    /// used to build download paths. TaskName can only be set from inside the assembly, as Make
    /// does.
    /// </summary>
    public class TaskSimpleInfoModel : IRenderTaskVM
    {
        public long Id
        {
            get;
            set;
        }
        public string OutputFilename
        {
            get;
            set;
        }
        public string OutputFileExt
        {
            get;
            set;
        }
        public string OwnerName
        {
            get;
            set;
        }
        public string ShowId
        {
            get;
            set;
        }
        public long OwnerId
        {
            get;
            set;
        }

        public string TaskName { get; internal set; }

        public Dictionary<string,string> Properties { get; set; }

        public string Camera { get; set; }

        public string Layer { get; set; }

        public string Take { get; set; }

        public long CreateTime { get; set; }
    }

    /// <summary>
    /// Treats two frame files as equal when their full names match or their last path segments
    /// match, so files from different folders with the same name count as duplicates.
    /// </summary>
    internal class FrameFileModelComparer : IEqualityComparer<FrameFileModel>
    {
        public bool Equals(FrameFileModel x, FrameFileModel y)
        {
            if (x.Name == y.Name)
            {
                return true;
            }
            string p1 = GetFName(x);
            string p2 = GetFName(y);
            return p1 == p2;
        }

        /// <summary>
        /// Returns the tail from the last '/', or else the last '\\', including the separator, e.g.
        /// "a/b/f.exr" gives "/f.exr".
        /// </summary>
        private string GetFName(FrameFileModel obj)
        {
            if (!string.IsNullOrEmpty(obj.Name))
            {
                var i = obj.Name.LastIndexOf('/');
                if (i != -1)
                {
                    return obj.Name.Substring(i);
                }
                i = obj.Name.LastIndexOf('\\');
                if (i != -1)
                {
                    return obj.Name.Substring(i);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Hashes the same key that Equals compares, so entries Equals matches by last segment land
        /// in the same bucket for Distinct.
        /// </summary>
        public int GetHashCode(FrameFileModel obj)
        {
            return GetFName(obj).GetHashCode();
        }
    }
}
