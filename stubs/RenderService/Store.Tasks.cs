// Stand-in for the rendering service (not the real service): the render tasks of the users, kept
// in memory. A task is the JSON the service sends for it (the lower case names the client's
// RenderTaskModel reads), the package uploaded for it, its frames and its result files. The
// stand-in does not render: a test gives a task its frames and result files through a /stub/ route.
using System.Text.Json.Nodes;

namespace RenderService
{
    public class TaskRecord
    {
        public long Id { get; set; }
        public long Owner { get; set; }

        /// <summary>
        /// The task as the service sends it.
        /// </summary>
        public JsonObject Data { get; set; }

        /// <summary>
        /// The package of the task's files; the tasks of one scene share one.
        /// </summary>
        public TaskPackage Package { get; set; }

        public List<JsonObject> Frames { get; } = new List<JsonObject>();

        public int Status
        {
            get => (int)Data["status"];
            set => Data["status"] = value;
        }
    }

    public class TaskPackage
    {
        public string Name { get; set; }
        public MemoryStream Bytes { get; } = new MemoryStream();
        public bool Finished { get; set; }
    }

    /// <summary>
    /// A result file of a task, with the CRC32 of each byte range served of it ("bytes=a-b").
    /// </summary>
    public class ResultFile
    {
        public long TaskId { get; set; }
        public byte[] Bytes { get; set; }
        public Dictionary<string, string> RangeHashes { get; } = new Dictionary<string, string>();

        /// <summary>
        /// How many of the next ranges are sent damaged (a test's setting).
        /// </summary>
        public int CorruptCount { get; set; }
    }

    public partial class Store
    {
        /// <summary>
        /// Reply codes of the task calls.
        /// </summary>
        public const int MissingParameter = 1;
        public const int FileNotExists = 2;
        public const int TaskStateError = 3;
        public const int TaskNotExists = 8;
        public const int HashMismatch = 53;

        /// <summary>
        /// Task states: waiting for its files (and queued), rendering, completed, suspended, stopped.
        /// </summary>
        public const int TaskWaiting = 0;
        public const int TaskRendering = 1;
        public const int TaskCompleted = 2;
        public const int TaskSuspended = 3;
        public const int TaskStopped = 4;

        /// <summary>
        /// A task may be suspended this many times.
        /// </summary>
        public const int MaxSuspendTimes = 3;

        private readonly List<TaskRecord> tasks = new List<TaskRecord>();
        private readonly Dictionary<string, ResultFile> resultFiles = new Dictionary<string, ResultFile>();
        private long lastTaskId = 10000;
        private long lastFrameId = 50000;

        public static long TaskClock => DateTimeOffset.Now.ToUnixTimeSeconds();

        /// <summary>
        /// A new task of the user, waiting for its files; fields are the task's own fields
        /// (name, mode, type, ...), createtime may be given.
        /// </summary>
        public TaskRecord NewTask(UserRecord user, JsonObject fields)
        {
            lock (sync)
            {
                var createTime = (long?)fields["createtime"] ?? TaskClock;
                var day = DateTimeOffset.FromUnixTimeSeconds(createTime).ToLocalTime().Date;
                var record = new TaskRecord
                {
                    Id = ++lastTaskId,
                    Owner = user.Id,
                    Data = new JsonObject
                    {
                        ["status"] = TaskWaiting,
                        ["mode"] = 0,
                        ["priority"] = 0,
                        ["datacenter"] = 1,
                        ["server"] = 0,
                        ["userforcestop"] = 0,
                        ["userstopped"] = false,
                        ["suspendtimes"] = 0,
                        ["downloaded"] = 0,
                        ["originalgross"] = -1,
                        ["completedtime"] = 0,
                    },
                };
                foreach (var item in fields)
                {
                    record.Data[item.Key] = item.Value?.DeepClone();
                }
                record.Data["id"] = record.Id;
                record.Data["owner"] = user.Id;
                record.Data["ownername"] = user.Username;
                record.Data["createtime"] = createTime;
                record.Data["createdayindex"] = tasks.Count(m => m.Owner == user.Id
                    && DateTimeOffset.FromUnixTimeSeconds((long)m.Data["createtime"]).ToLocalTime().Date == day) + 1;
                tasks.Add(record);
                return record;
            }
        }

        public TaskRecord FindTask(UserRecord user, long id)
        {
            lock (sync)
            {
                return tasks.FirstOrDefault(m => m.Id == id && m.Owner == user.Id);
            }
        }

        public List<JsonObject> TasksOf(UserRecord user)
        {
            lock (sync)
            {
                return tasks.Where(m => m.Owner == user.Id).Select(m => (JsonObject)m.Data.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// The tasks of a list of ids that the user or one of its sub-accounts owns.
        /// </summary>
        public List<JsonObject> TasksOf(UserRecord user, IEnumerable<long> ids)
        {
            lock (sync)
            {
                var set = new HashSet<long>(ids);
                return tasks.Where(m => (m.Owner == user.Id || Num(GetUser(m.Owner)?.Info["ParentId"]) == user.Id) && set.Contains(m.Id)).Select(m => (JsonObject)m.Data.DeepClone()).ToList();
            }
        }

        public List<JsonObject> FramesOf(UserRecord user)
        {
            lock (sync)
            {
                return tasks.Where(m => m.Owner == user.Id).SelectMany(m => m.Frames).Select(m => (JsonObject)m.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// The tasks of the user's sub-accounts, created in the history period when one is given
        /// (see InPeriod).
        /// </summary>
        public List<JsonObject> SubuserTasksOf(UserRecord user, string period)
        {
            lock (sync)
            {
                return tasks.Where(m => Num(GetUser(m.Owner)?.Info["ParentId"]) == user.Id && (period == null || InPeriod(Num(m.Data["createtime"]), period)))
                    .Select(m => (JsonObject)m.Data.DeepClone()).ToList();
            }
        }

        public List<JsonObject> SubuserFramesOf(UserRecord user)
        {
            lock (sync)
            {
                return tasks.Where(m => Num(GetUser(m.Owner)?.Info["ParentId"]) == user.Id).SelectMany(m => m.Frames).Select(m => (JsonObject)m.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// Charges a completed task its render money: the part of its "gross" (which a test gives
        /// it, as the stand-in prices no render) not charged yet goes from the owner's balance,
        /// with a consumption record.
        /// </summary>
        public void ChargeRender(TaskRecord task)
        {
            lock (sync)
            {
                long due = Num(task.Data["gross"]) - Num(task.Data["chargedgross"]);
                var user = GetUser(task.Owner);
                if (due <= 0 || user == null)
                {
                    return;
                }
                task.Data["chargedgross"] = Num(task.Data["gross"]);
                Consume(user, MethodRender, task.Id.ToString(), due, (int)Num(task.Data["apptype"]), "渲染", new JsonObject
                {
                    ["rendertaskid"] = task.Id,
                    ["rendertaskname"] = (string)task.Data["name"],
                    ["camera"] = task.Data["camera"]?.DeepClone(),
                    ["renderframeindex"] = task.Data["framelist"]?.DeepClone(),
                });
            }
        }

        /// <summary>
        /// Changes a task of the user under the lock: change returns an error (code, text) or null.
        /// </summary>
        public (int Code, string Msg)? ChangeTask(UserRecord user, long id, Func<TaskRecord, (int, string)?> change)
        {
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id && m.Owner == user.Id);
                return task == null ? (TaskNotExists, "任务不存在") : change(task);
            }
        }

        /// <summary>
        /// Removes a task with its frames and result files; a rendering task must be stopped first.
        /// </summary>
        public (int Code, string Msg)? DeleteTask(UserRecord user, long id)
        {
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id && m.Owner == user.Id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                if (task.Status == TaskRendering && (int)task.Data["userforcestop"] == 0)
                {
                    return (TaskStateError, "任务渲染中，请先急停");
                }
                tasks.Remove(task);
                foreach (var key in resultFiles.Where(m => m.Value.TaskId == id).Select(m => m.Key).ToList())
                {
                    resultFiles.Remove(key);
                }
                return null;
            }
        }

        /// <summary>
        /// Writes a block of the package of the tasks at position. The tasks must be the user's
        /// and still waiting for their files.
        /// </summary>
        public (int Code, string Msg)? WriteBlock(UserRecord user, List<long> ids, string filename, long position, byte[] block)
        {
            lock (sync)
            {
                var list = tasks.Where(m => m.Owner == user.Id && ids.Contains(m.Id)).ToList();
                if (ids.Count == 0 || list.Count != ids.Distinct().Count())
                {
                    return (TaskNotExists, "任务不存在");
                }
                if (list.Any(m => m.Status != TaskWaiting))
                {
                    return (TaskStateError, "任务不在等待上传状态");
                }
                var package = list.Select(m => m.Package).FirstOrDefault(m => m != null) ?? new TaskPackage();
                package.Name = filename;
                foreach (var task in list)
                {
                    task.Package = package;
                }
                package.Bytes.Position = position;
                package.Bytes.Write(block, 0, block.Length);
                return null;
            }
        }

        /// <summary>
        /// The package of the tasks is whole: they start to render.
        /// </summary>
        public (int Code, string Msg)? FinishUpload(UserRecord user, List<long> ids)
        {
            lock (sync)
            {
                var list = tasks.Where(m => m.Owner == user.Id && ids.Contains(m.Id)).ToList();
                if (list.Count == 0)
                {
                    return (TaskNotExists, "任务不存在");
                }
                if (list.Any(m => m.Package == null))
                {
                    return (TaskStateError, "任务没有上传文件");
                }
                foreach (var task in list.Where(m => m.Status == TaskWaiting))
                {
                    task.Package.Finished = true;
                    task.Status = TaskRendering;
                    task.Data["starttime"] = TaskClock;
                    task.Data["jobid"] = "J" + task.Id;
                }
                return null;
            }
        }

        /// <summary>
        /// The package of a task as it is now: its name, whether it is whole and its bytes; null
        /// when none was uploaded.
        /// </summary>
        public (string Name, bool Finished, byte[] Bytes)? PackageOf(long id)
        {
            lock (sync)
            {
                var package = tasks.FirstOrDefault(m => m.Id == id)?.Package;
                return package == null ? null : (package.Name, package.Finished, package.Bytes.ToArray());
            }
        }

        /// <summary>
        /// Gives a task its frames and result files (what a render would make): frames is a list of
        /// {frameindex, status, files: [{name, content (base64)}]}. The task is then completed (and
        /// charged).
        /// </summary>
        public (int Code, string Msg)? SetResults(long id, JsonArray frames)
        {
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                var outputs = new JsonArray();
                foreach (var frame in frames.OfType<JsonObject>())
                {
                    var files = new JsonArray();
                    foreach (var file in (frame["files"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    {
                        var name = (string)file["name"];
                        var bytes = Convert.FromBase64String((string)file["content"] ?? "");
                        resultFiles[name] = new ResultFile { TaskId = id, Bytes = bytes };
                        files.Add(new JsonObject { ["name"] = name, ["size"] = (long)bytes.Length });
                        outputs.Add(new JsonObject { ["name"] = name, ["size"] = (long)bytes.Length });
                    }
                    task.Frames.Add(new JsonObject
                    {
                        ["id"] = ++lastFrameId,
                        ["frameindex"] = (int?)frame["frameindex"] ?? 0,
                        ["status"] = (int?)frame["status"] ?? 0,
                        ["rendertaskid"] = id,
                        ["taskid"] = id,
                        ["datacenter"] = (int)task.Data["datacenter"],
                        ["server"] = (int)task.Data["server"],
                        ["files"] = files,
                        ["filepath"] = files.Count > 0 ? (string)files[0]["name"] : null,
                        ["filesize"] = files.Sum(m => (long)m["size"]),
                        ["downloaded"] = false,
                    });
                }
                task.Data["renderoutputfiles"] = outputs;
                task.Data["framecount"] = task.Frames.Count;
                task.Status = TaskCompleted;
                task.Data["completedtime"] = TaskClock;
                ChargeRender(task);
                return null;
            }
        }

        /// <summary>
        /// Marks frames of the user downloaded; returns how many were found.
        /// </summary>
        public int SetFramesDownloaded(UserRecord user, List<long> frameIds)
        {
            lock (sync)
            {
                var frames = tasks.Where(m => m.Owner == user.Id).SelectMany(m => m.Frames).Where(m => frameIds.Contains((long)m["id"])).ToList();
                foreach (var frame in frames)
                {
                    frame["downloaded"] = true;
                }
                return frames.Count;
            }
        }

        /// <summary>
        /// A result file of the user's tasks, or null.
        /// </summary>
        public ResultFile FindResultFile(UserRecord user, string path)
        {
            lock (sync)
            {
                return resultFiles.TryGetValue(path, out var file) && tasks.Any(m => m.Id == file.TaskId && m.Owner == user.Id) ? file : null;
            }
        }

        /// <summary>
        /// The bytes start..end of the file as they are sent, recording the range's CRC32 (of the
        /// file's true bytes). A damaged range (CorruptCount) has its first byte changed.
        /// </summary>
        public byte[] ServeRange(ResultFile file, long start, long end, string rangeKey)
        {
            lock (sync)
            {
                var bytes = file.Bytes.Skip((int)start).Take((int)(end - start + 1)).ToArray();
                file.RangeHashes[rangeKey] = Crc32(bytes).ToString("x8");
                if (file.CorruptCount > 0 && bytes.Length > 0)
                {
                    file.CorruptCount--;
                    bytes = (byte[])bytes.Clone();
                    bytes[0] ^= 0xFF;
                }
                return bytes;
            }
        }

        public Dictionary<string, string> RangeHashesOf(ResultFile file)
        {
            lock (sync)
            {
                return new Dictionary<string, string>(file.RangeHashes);
            }
        }

        private int uploadCorruptCount;

        /// <summary>
        /// The next count upload blocks arrive damaged (a test's setting).
        /// </summary>
        public void CorruptNextUploads(int count)
        {
            lock (sync)
            {
                uploadCorruptCount = count;
            }
        }

        /// <summary>
        /// The block as it arrives: damaged (first byte changed) while uploads are to be damaged.
        /// </summary>
        public byte[] ArrivedBlock(byte[] block)
        {
            lock (sync)
            {
                if (uploadCorruptCount <= 0 || block.Length == 0)
                {
                    return block;
                }
                uploadCorruptCount--;
                var damaged = (byte[])block.Clone();
                damaged[0] ^= 0xFF;
                return damaged;
            }
        }

        public bool CorruptNextRanges(string path, int count)
        {
            lock (sync)
            {
                if (!resultFiles.TryGetValue(path, out var file))
                {
                    return false;
                }
                file.CorruptCount = count;
                return true;
            }
        }

        private static readonly uint[] Crc32Table = Enumerable.Range(0, 256).Select(i =>
        {
            var crc = (uint)i;
            for (int j = 0; j < 8; j++)
            {
                crc = (crc & 1) == 1 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return crc;
        }).ToArray();

        /// <summary>
        /// CRC-32 (IEEE), as the client's CRC32Hash computes it.
        /// </summary>
        public static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                crc = Crc32Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// A page of a server-side table (the DataTables request the clients post): rows whose
        /// columns match the columns' search values and operators (GE, LE, GT, LT, EQ, NE), sorted
        /// by the order's columns, from start, length rows (all when length is not positive).
        /// Null and an error text when the request cannot be answered.
        /// </summary>
        public static List<JsonObject> DataTablePage(List<JsonObject> rows, JsonObject request, out int filtered, out string error)
        {
            filtered = 0;
            error = null;
            var columns = (request["columns"] as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();
            IEnumerable<JsonObject> query = rows;
            foreach (var column in columns)
            {
                var name = (string)column["data"];
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                var search = (string)column["search"]?["value"];
                if (!string.IsNullOrEmpty(search))
                {
                    query = query.Where(m => string.Equals(CellText(m[name]), search, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                foreach (var op in (column["operator"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                {
                    var opName = ((string)op["name"] ?? "").ToUpperInvariant();
                    var value = (string)op["value"];
                    Func<int, bool> test = opName switch
                    {
                        "GE" => c => c >= 0,
                        "LE" => c => c <= 0,
                        "GT" => c => c > 0,
                        "LT" => c => c < 0,
                        "EQ" => c => c == 0,
                        "NE" => c => c != 0,
                        _ => null,
                    };
                    if (test == null)
                    {
                        error = "未知的比较 " + op["name"];
                        return null;
                    }
                    query = query.Where(m => m[name] != null && test(CompareCells(CellText(m[name]), value))).ToList();
                }
            }
            var list = query.ToList();
            IOrderedEnumerable<JsonObject> ordered = null;
            foreach (var order in (request["order"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            {
                var index = (int?)order["column"] ?? -1;
                var name = index >= 0 && index < columns.Count ? (string)columns[index]["data"] : null;
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                var comparer = Comparer<string>.Create(CompareCells);
                var desc = ((string)order["dir"] ?? "").StartsWith("desc", StringComparison.OrdinalIgnoreCase);
                ordered = ordered == null
                    ? (desc ? list.OrderByDescending(m => CellText(m[name]), comparer) : list.OrderBy(m => CellText(m[name]), comparer))
                    : (desc ? ordered.ThenByDescending(m => CellText(m[name]), comparer) : ordered.ThenBy(m => CellText(m[name]), comparer));
            }
            if (ordered != null)
            {
                list = ordered.ToList();
            }
            filtered = list.Count;
            var start = Math.Max(0, (int?)request["start"] ?? 0);
            var length = (int?)request["length"] ?? 0;
            return list.Skip(start).Take(length > 0 ? length : int.MaxValue).ToList();
        }

        private static string CellText(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            return node is JsonValue v && v.TryGetValue<string>(out var s) ? s : node.ToJsonString();
        }

        /// <summary>
        /// Numbers by value, other texts by their characters; a missing value comes first.
        /// </summary>
        private static int CompareCells(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            if (double.TryParse(a, out var x) && double.TryParse(b, out var y))
            {
                return x.CompareTo(y);
            }
            return string.CompareOrdinal(a, b);
        }
    }
}
