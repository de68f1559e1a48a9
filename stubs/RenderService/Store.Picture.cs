// Stand-in for the rendering service (not the real service): the picture client's task calls
// beside those of Store.Tasks.cs. Whether a task's files are still kept (so that it can be
// cloned), the clone of a task with other cameras and settings, the stop of a render that saves
// the image rendered so far, the mailing of a task's results, the AI extend jobs of result images
// and the preview of the image being rendered. Computed from the tasks the stand-in holds; the
// saved image itself comes, as all results do, through /stub/task/result, and the image being
// rendered through /stub/task/rendering.
using System.Text.Json.Nodes;

namespace RenderService
{
    public partial class Store
    {
        /// <summary>
        /// Null when the task of the user still has its whole package (kept SourceKeepDays after
        /// it was created), otherwise why not: task not there (8) or its files gone (2).
        /// </summary>
        public (int Code, string Msg)? TaskFilesKept(UserRecord user, long id)
        {
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id && m.Owner == user.Id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                if (task.Package == null || !task.Package.Finished || TaskClock - (long)task.Data["createtime"] > SourceKeepDays * 24 * 3600L)
                {
                    return (FileNotExists, "任务文件不存在");
                }
                return null;
            }
        }

        /// <summary>
        /// New tasks from the files of the user's task, one per camera (name, note, size
        /// "width*height"), with the task's fields and properties, the given properties over them.
        /// They render at once, first a sample when ShouldCreateSample is "1". Their ids in ids.
        /// </summary>
        public (int Code, string Msg)? CloneTask(UserRecord user, long id, List<(string Name, string Note, string Size)> cameras
            , Dictionary<string, string> properties, out List<long> ids)
        {
            ids = new List<long>();
            lock (sync)
            {
                var error = TaskFilesKept(user, id);
                if (error != null)
                {
                    return error;
                }
                if (cameras == null || cameras.Count == 0 || cameras.Any(m => string.IsNullOrEmpty(m.Name)))
                {
                    return (MissingParameter, "缺少相机");
                }
                var source = tasks.First(m => m.Id == id);
                var props = (source.Data["properties"] as JsonObject)?.DeepClone() as JsonObject ?? new JsonObject();
                foreach (var item in properties ?? new Dictionary<string, string>())
                {
                    props[item.Key] = item.Value;
                }
                var sample = props["ShouldCreateSample"]?.ToString() == "1";
                foreach (var camera in cameras)
                {
                    var size = (camera.Size ?? "").Split('*');
                    var fields = new JsonObject();
                    foreach (var name in new[] { "name", "type", "mode", "softname", "softversion", "rendername", "plugins", "framelist", "datacenter" }.Where(m => source.Data[m] != null))
                    {
                        fields[name] = source.Data[name].DeepClone();
                    }
                    var camProps = (JsonObject)props.DeepClone();
                    if (size.Length == 2)
                    {
                        camProps["renderwidth"] = size[0];
                        camProps["renderheight"] = size[1];
                    }
                    fields["camera"] = camera.Name;
                    fields["note"] = camera.Note;
                    fields["properties"] = camProps;
                    var task = NewTask(user, fields);
                    task.Package = source.Package;
                    task.Status = TaskRendering;
                    task.Data["starttime"] = TaskClock;
                    task.Data["isminicaleresult"] = sample;
                    task.Data[sample ? "samplejobid" : "jobid"] = (sample ? "S" : "J") + task.Id;
                    ids.Add(task.Id);
                }
                return null;
            }
        }

        /// <summary>
        /// Stops the rendering task of the user to save what it rendered so far; the job must be
        /// the task's job or its sample's.
        /// </summary>
        public (int Code, string Msg)? StopToSave(UserRecord user, long id, string jobId)
        {
            return ChangeTask(user, id, task =>
            {
                if (string.IsNullOrEmpty(jobId) || (jobId != (string)task.Data["jobid"] && jobId != (string)task.Data["samplejobid"]))
                {
                    return (TaskStateError, "作业不属于该任务");
                }
                if (task.Status != TaskRendering || (bool?)task.Data["stoppedsaveimage"] == true)
                {
                    return (TaskStateError, "任务不在渲染中");
                }
                task.Data["stoppedsaveimage"] = true;
                return null;
            });
        }

        private readonly List<JsonObject> aiJobs = new List<JsonObject>();

        /// <summary>
        /// Mails the results of the user's task once it is rendered: the address, the name format
        /// of the files, the net disk (sendtype 1 marks the task "to mail" in the list). A task
        /// whose files are gone (older than SourceKeepDays) or that was stopped cannot be mailed.
        /// </summary>
        public (int Code, string Msg)? MailResults(UserRecord user, long id, string email, string format, bool autoDownload, string disk)
        {
            return ChangeTask(user, id, task =>
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    return (MissingParameter, "缺少邮箱地址");
                }
                if (task.Status == TaskStopped || TaskClock - (long)task.Data["createtime"] > SourceKeepDays * 24 * 3600L)
                {
                    return (TaskStateError, "任务已停止或已过期，无法发送邮件");
                }
                task.Data["sendtype"] = 1;
                task.Data["email"] = email;
                task.Data["emailformat"] = format;
                task.Data["autodownload"] = autoDownload;
                task.Data["netdisk"] = disk;
                return null;
            });
        }

        /// <summary>
        /// A new AI extend job of the result image of the user's task, to width * height with the
        /// passes chosen; the task must have rendered an image. Its id in id.
        /// </summary>
        public (int Code, string Msg)? NewAiExtend(UserRecord user, long taskId, int width, int height, bool ao, bool color, bool mtl, out long id)
        {
            id = 0;
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == taskId && m.Owner == user.Id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                if (width <= 0 || height <= 0)
                {
                    return (MissingParameter, "缺少扩图尺寸");
                }
                if ((task.Data["renderoutputfiles"] as JsonArray)?.Count > 0 != true)
                {
                    return (FileNotExists, "任务没有出图");
                }
                aiJobs.Add(new JsonObject
                {
                    ["id"] = id = ++lastTaskId,
                    ["task_id"] = taskId,
                    ["name"] = (string)task.Data["name"],
                    ["camera"] = task.Data["camera"]?.DeepClone(),
                    ["width"] = width,
                    ["height"] = height,
                    ["aoenable"] = ao,
                    ["colorenable"] = color,
                    ["mtlenable"] = mtl,
                    ["status"] = TaskWaiting,
                    ["owner"] = user.Id,
                    ["createtime"] = TaskClock,
                });
                return null;
            }
        }

        /// <summary>
        /// The preview of the user's task: the image so far and progress of its frame being
        /// rendered (of that index, when one is given), else (once completed) its first result
        /// image with progress "100%"; code 2 when it has neither.
        /// </summary>
        public (int Code, string Msg)? PreviewOf(UserRecord user, long id, int? frameIndex, out byte[] image, out string progress)
        {
            image = null;
            progress = null;
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id && m.Owner == user.Id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                var frame = task.Frames.FirstOrDefault(m => (int?)m["status"] == FrameRendering && (frameIndex == null || (int?)m["frameindex"] == frameIndex));
                if (frame != null)
                {
                    snapshots.TryGetValue((long)frame["id"], out image);
                    progress = (string)frame["progress"];
                    return null;
                }
                var first = resultFiles.Values.FirstOrDefault(m => m.TaskId == id);
                if (task.Status == TaskCompleted && first != null)
                {
                    image = first.Bytes;
                    progress = "100%";
                    return null;
                }
                return (FileNotExists, "暂无预览");
            }
        }
    }
}
