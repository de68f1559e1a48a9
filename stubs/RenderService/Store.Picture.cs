// Stand-in for the rendering service (not the real service): the picture client's task calls
// beside those of Store.Tasks.cs. Whether a task's files are still kept (so that it can be
// cloned), the clone of a task with other cameras and settings, and the stop of a render that
// saves the image rendered so far. Computed from the tasks the stand-in holds; the saved image
// itself comes, as all results do, through /stub/task/result.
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
    }
}
