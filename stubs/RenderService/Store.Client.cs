// Stand-in for the rendering service (not the real service): what the client's shared screens send
// beside the tasks, kept in memory: a task's source package packed for download and the charges
// of source downloads, the pictures of support mails, and the feedback with its pictures.
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RenderService
{
    /// <summary>
    /// A picture a user uploaded (into a support mail, or as a feedback proof).
    /// </summary>
    public class UploadedImage
    {
        public long Id { get; set; }
        public long Owner { get; set; }
        public string Name { get; set; }
        public byte[] Bytes { get; set; }
    }

    public partial class Store
    {
        /// <summary>
        /// Reply codes of the source pack: the task's source files are gone, or cannot be packed.
        /// </summary>
        public const int SourceExpired = 9;
        public const int PackFailed = 60;

        /// <summary>
        /// The source files of a task are kept this many days after it was created.
        /// </summary>
        public const int SourceKeepDays = 14;

        /// <summary>
        /// What a finished source download costs (the client's notice: 1 of the render money).
        /// </summary>
        public const long SourceDownloadGross = 100;

        private readonly List<UploadedImage> images = new List<UploadedImage>();
        private readonly List<JsonObject> feedbacks = new List<JsonObject>();
        private readonly Dictionary<long, int> sourceDownloadPays = new Dictionary<long, int>();
        private long lastImageId = 0;
        private long lastFeedbackId = 0;

        /// <summary>
        /// Gives a task its source package, whole, as an upload would.
        /// </summary>
        public (int Code, string Msg)? SetPackage(long id, string name, byte[] bytes)
        {
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                task.Package = new TaskPackage { Name = name, Finished = true };
                task.Package.Bytes.Write(bytes, 0, bytes.Length);
                return null;
            }
        }

        /// <summary>
        /// Packs the whole source package of the user's task into a zip, kept as a file of the
        /// task that the download route serves: its path and size.
        /// </summary>
        public (int Code, string Msg)? PackSource(UserRecord user, long id, out string path, out long size)
        {
            path = null;
            size = 0;
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id && m.Owner == user.Id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                if (TaskClock - (long)task.Data["createtime"] > SourceKeepDays * 24 * 3600L)
                {
                    return (SourceExpired, "任务过期，源文件已删除");
                }
                if (task.Package == null || !task.Package.Finished)
                {
                    return (PackFailed, "任务没有完整的源文件");
                }
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var entry = archive.CreateEntry(task.Package.Name ?? "source").Open())
                {
                    entry.Write(task.Package.Bytes.ToArray());
                }
                path = $"source/{id}/{id}.zip";
                resultFiles[path] = new ResultFile { TaskId = id, Bytes = zip.ToArray() };
                size = zip.Length;
                return null;
            }
        }

        /// <summary>
        /// Charges a source download of the user's task to the client type's balance, with its
        /// consumption record; the number of charges of the task.
        /// </summary>
        public (int Code, string Msg)? PaySourceDownload(UserRecord user, long id, int appType, out int count)
        {
            count = 0;
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id && m.Owner == user.Id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                Consume(user, MethodSourceDownload, id.ToString(), SourceDownloadGross, appType, "源文件下载", new JsonObject { ["rendertaskname"] = (string)task.Data["name"] });
                sourceDownloadPays.TryGetValue(id, out count);
                sourceDownloadPays[id] = ++count;
                return null;
            }
        }

        public int SourceDownloadPays(long id)
        {
            lock (sync)
            {
                return sourceDownloadPays.TryGetValue(id, out var count) ? count : 0;
            }
        }

        public UploadedImage AddImage(UserRecord user, string name, byte[] bytes)
        {
            lock (sync)
            {
                var image = new UploadedImage { Id = ++lastImageId, Owner = user.Id, Name = name, Bytes = bytes };
                images.Add(image);
                return image;
            }
        }

        public UploadedImage GetImage(long id)
        {
            lock (sync)
            {
                return images.FirstOrDefault(m => m.Id == id);
            }
        }

        /// <summary>
        /// Keeps a feedback of the user (its fields as sent: context, type, connect, grade,
        /// apptype, img_ids): its text is needed, and its pictures must be the user's own uploads.
        /// The feedback's id.
        /// </summary>
        public (int Code, string Msg)? AddFeedback(UserRecord user, JsonObject fields, out long id)
        {
            id = 0;
            var row = (JsonObject)LowerKeys(fields);
            if (string.IsNullOrWhiteSpace(row["context"]?.GetValueKind() == JsonValueKind.String ? (string)row["context"] : null))
            {
                return (MissingParameter, "缺少反馈内容");
            }
            var imageIds = (row["img_ids"] as JsonArray ?? new JsonArray()).Select(Num).ToList();
            lock (sync)
            {
                var list = imageIds.Select(m => images.FirstOrDefault(i => i.Id == m && i.Owner == user.Id)).ToList();
                if (list.Any(m => m == null))
                {
                    return (FileNotExists, "图片不存在");
                }
                row["id"] = id = ++lastFeedbackId;
                row["owner"] = user.Id;
                row["ownername"] = user.Username;
                row["time"] = TaskClock;
                row["images"] = new JsonArray(list.Select(m => (JsonNode)new JsonObject { ["id"] = m.Id, ["name"] = m.Name, ["size"] = m.Bytes.Length }).ToArray());
                feedbacks.Add(row);
                return null;
            }
        }

        public List<JsonObject> FeedbacksOf(string username)
        {
            lock (sync)
            {
                return feedbacks.Where(m => (string)m["ownername"] == username).Select(m => (JsonObject)m.DeepClone()).ToList();
            }
        }
    }
}
