// Stand-in for the rendering service (not the real service): the render tasks of the signed-in
// user. Create, the block upload of a task's package and its end, the task list pages (also the
// sub-accounts' tasks, and by history period), task get, stop, suspend and resume (a finished
// sample resumes into its full render), delete, priority, complete (which charges the task), the
// frame list (also of sub-accounts' tasks), the result files (sizes, ranges, the CRC32 hash file)
// and the downloaded marks, answered from the tasks the stand-in holds (Store.Tasks.cs). The
// stand-in does not render: the /stub/ routes let a test add tasks, give a task its results, read
// a package and damage the next upload blocks or the next ranges of a result file.
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class TaskRoutes
    {
        public class CameraBody
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// The task as the plugin hands it over.
        /// </summary>
        public class CreateBody
        {
            public string Name { get; set; }
            public string SceneName { get; set; }
            public string SoftName { get; set; }
            public string SoftVersion { get; set; }
            public string FrameList { get; set; }
            public int Type { get; set; }
            public int Mode { get; set; }
            public int MachineLimit { get; set; }
            public int TaskTimeoutMinutes { get; set; }
            public bool IsNightMode { get; set; }
            public string RenderOutputFile { get; set; }
            public Dictionary<string, string> Plugins { get; set; }
            public Dictionary<string, string> Properties { get; set; }
            public List<CameraBody> Cameras { get; set; }
        }

        public class IdBody
        {
            public long Id { get; set; }
            public string JobId { get; set; }
        }

        public class PriorityBody
        {
            public long ID { get; set; }
            public string JobID { get; set; }
            public int Priority { get; set; }
        }

        public class FileSizeBody
        {
            public long SubUserID { get; set; }
            public string FilePath { get; set; }
        }

        public class ZipSizeBody
        {
            public List<long> TaskIds { get; set; }
            public long ZipSize { get; set; }
        }

        private static IResult Result((int Code, string Msg)? error, object data = null)
        {
            return error == null ? Reply.Ok(data) : Reply.Error(error.Value.Code, error.Value.Msg);
        }

        private static IResult NotLogin() => Reply.Error(Store.NotLogin, "未登录");

        private static IResult DataTable(List<JsonObject> rows, JsonObject request)
        {
            var page = Store.DataTablePage(rows, request, out var filtered, out var error);
            if (page == null)
            {
                return Reply.Error(Store.MissingParameter, error);
            }
            return Results.Json(new Dictionary<string, object> { ["error"] = 0, ["errormsg"] = "", ["data"] = page, ["recordsFiltered"] = filtered });
        }

        private static List<long> Ids(HttpRequest req)
        {
            return req.Query["id"].Select(m => long.TryParse(m, out var id) ? id : 0).Where(m => m > 0).ToList();
        }

        /// <summary>
        /// Whose result files a call reads: the sub-account it names, when the user owns it, else
        /// the user.
        /// </summary>
        private static UserRecord FilesOwner(Store store, UserRecord user, long subId)
        {
            return (subId == 0 ? null : store.SubuserOf(user, subId)) ?? user;
        }

        /// <summary>
        /// A stop, priority change or completion names the task's job or its sample's: another
        /// job id is refused.
        /// </summary>
        private static bool OtherJob(TaskRecord task, string jobId)
        {
            return !string.IsNullOrEmpty(jobId) && jobId != (string)task.Data["jobid"] && jobId != (string)task.Data["samplejobid"];
        }

        public static void MapTaskRoutes(this WebApplication app, Store store)
        {
            // Creates a task of the user, waiting for its files; the reply carries its id.
            app.MapPost("/api/v1/quavera/task/create", (CreateBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                if (string.IsNullOrEmpty(body?.Name) || string.IsNullOrEmpty(body.SoftName))
                {
                    return Reply.Error(Store.MissingParameter, "缺少任务名或软件名");
                }
                var fields = new JsonObject
                {
                    ["name"] = body.Name,
                    ["type"] = body.Type,
                    ["mode"] = body.Mode,
                    ["softname"] = body.SoftName,
                    ["softversion"] = int.TryParse(body.SoftVersion, out var version) ? version : 0,
                    ["framelist"] = body.FrameList,
                    ["machinelimit"] = body.MachineLimit,
                    ["tasktimeoutminutes"] = body.TaskTimeoutMinutes,
                    ["isnightmode"] = body.IsNightMode,
                    ["camera"] = body.Cameras == null ? null : string.Join(",", body.Cameras.Select(m => m.Name)),
                    ["properties"] = JsonSerializerNode(body.Properties ?? new Dictionary<string, string>()),
                    ["plugins"] = JsonSerializerNode(body.Plugins ?? new Dictionary<string, string>()),
                    ["renderoutputfilename"] = body.RenderOutputFile,
                };
                if (int.TryParse(req.Query["datacenter"], out var dc))
                {
                    fields["datacenter"] = dc;
                }
                // The client type whose balance pays the render.
                fields["apptype"] = int.TryParse(req.Headers["x-client-type"], out var appType) ? appType : 0;
                var task = store.NewTask(user, fields);
                return Results.Json(new Dictionary<string, object> { ["error"] = 0, ["errormsg"] = "", ["id"] = task.Id });
            });

            // One block of the package of the tasks "id" (repeated): written at "position"; with
            // hasher=crc32 the block must match "hashvalue". The reply is the number of bytes taken.
            app.MapPost("/api/v1/quavera/task/upload", async (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var ids = Ids(req);
                if (ids.Count == 0 || !long.TryParse(req.Query["position"], out var position) || position < 0)
                {
                    return Reply.Error(Store.MissingParameter, "缺少参数 id 或 position");
                }
                var ms = new MemoryStream();
                await req.Body.CopyToAsync(ms);
                var block = store.ArrivedBlock(ms.ToArray());
                if (req.Query["hasher"] == "crc32"
                    && !string.Equals(Store.Crc32(block).ToString("X8"), req.Query["hashvalue"], StringComparison.OrdinalIgnoreCase))
                {
                    return Reply.Error(Store.HashMismatch, "CRC32校验失败");
                }
                var error = store.WriteBlock(user, ids, req.Query["filename"], position, block);
                return Result(error, block.Length);
            });

            // The package of the tasks "id" is whole: they start to render.
            app.MapPost("/api/v1/quavera/task/uploadfinished", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Result(store.FinishUpload(user, Ids(req)));
            });

            // The size of the package of the tasks, once it is made.
            app.MapPost("/api/v1/quavera/task/zipfile/size/set", (ZipSizeBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                foreach (var id in body?.TaskIds ?? new List<long>())
                {
                    var error = store.ChangeTask(user, id, task =>
                    {
                        task.Data["zipfilesize"] = body.ZipSize;
                        return null;
                    });
                    if (error != null)
                    {
                        return Result(error);
                    }
                }
                return Reply.Ok(null);
            });

            // A page of the user's tasks, or with "subaccount" of the sub-accounts' tasks; each
            // optionally of a history period "/yyyyMM" or "/2019" (the time block of the lists).
            app.MapPost("/api/v1/quavera/task/datatables/{*rest}", (string rest, JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var parts = (rest ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
                var period = parts.FirstOrDefault(m => m != "subaccount");
                var rows = parts.Contains("subaccount") ? store.SubuserTasksOf(user, period)
                    : store.TasksOf(user).Where(m => period == null || Store.InPeriod(Store.Num(m["createtime"]), period)).ToList();
                return DataTable(rows, body ?? new JsonObject());
            });

            // The tasks of a list of ids that the user or its sub-accounts own; none of them: code 8.
            app.MapPost("/api/v1/quavera/task/get", (List<long> ids, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var list = store.TasksOf(user, ids ?? new List<long>());
                return list.Count == 0 ? Reply.Error(Store.TaskNotExists, "任务不存在") : Reply.Ok(list);
            });

            // Stops a task for good: id and jobid in the query, or {"Id"} as the body.
            app.MapMethods("/api/v1/quavera/task/forcestop", new[] { "GET", "POST" }, async (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                long.TryParse(req.Query["id"], out var id);
                string jobId = req.Query["jobid"];
                if (id == 0 && req.ContentLength > 0)
                {
                    var body = await req.ReadFromJsonAsync<IdBody>();
                    id = body?.Id ?? 0;
                }
                return Result(store.ChangeTask(user, id, task =>
                {
                    if (OtherJob(task, jobId))
                    {
                        return (Store.TaskStateError, "作业不属于该任务");
                    }
                    if (task.Status == Store.TaskCompleted || task.Status == Store.TaskStopped)
                    {
                        return (Store.TaskStateError, "任务已结束");
                    }
                    task.Status = Store.TaskStopped;
                    task.Data["userforcestop"] = 1;
                    task.Data["userstopped"] = true;
                    return null;
                }));
            });

            // Suspends a rendering task, at most MaxSuspendTimes times.
            app.MapPost("/api/v1/quavera/task/suspend", (IdBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                return Result(store.ChangeTask(user, body?.Id ?? 0, task =>
                {
                    if (task.Status != Store.TaskRendering)
                    {
                        return (Store.TaskStateError, "任务不在渲染中");
                    }
                    var times = (int)task.Data["suspendtimes"];
                    if (times >= Store.MaxSuspendTimes)
                    {
                        return (Store.TaskStateError, "暂停次数已用完");
                    }
                    task.Data["suspendtimes"] = times + 1;
                    task.Status = Store.TaskSuspended;
                    return null;
                }));
            });

            // Resumes a suspended task; a finished sample starts its full render.
            app.MapPost("/api/v1/quavera/task/resume", (IdBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                return Result(store.ChangeTask(user, body?.Id ?? 0, task =>
                {
                    if (task.Status == Store.TaskCompleted && Store.Num(task.Data["isminicaleresult"]) != 0)
                    {
                        task.Data["isminicaleresult"] = false;
                        task.Data["jobid"] = "J" + task.Id;
                        task.Data["starttime"] = Store.TaskClock;
                        task.Data["completedtime"] = 0;
                    }
                    else if (task.Status != Store.TaskSuspended)
                    {
                        return (Store.TaskStateError, "任务未暂停");
                    }
                    task.Status = Store.TaskRendering;
                    return null;
                }));
            });

            // Deletes a task ("id"), on the address of its history period or not; a rendering one
            // must be stopped first.
            app.MapGet("/api/v1/quavera/task/delete/{*period}", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                long.TryParse(req.Query["id"], out var id);
                return Result(store.DeleteTask(user, id));
            });

            app.MapPost("/api/v1/quavera/task/setpriority", (PriorityBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                return Result(store.ChangeTask(user, body?.ID ?? 0, task =>
                {
                    if (OtherJob(task, body.JobID))
                    {
                        return (Store.TaskStateError, "作业不属于该任务");
                    }
                    if (body.Priority < 0)
                    {
                        return (Store.MissingParameter, "优先级不能小于0");
                    }
                    task.Data["priority"] = body.Priority;
                    return null;
                }));
            });

            // Marks a task's job (or its sample's) complete, and charges the task.
            app.MapPost("/api/v1/quavera/task/complete", (IdBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                return Result(store.ChangeTask(user, body?.Id ?? 0, task =>
                {
                    if (OtherJob(task, body.JobId))
                    {
                        return (Store.TaskStateError, "作业不属于该任务");
                    }
                    task.Status = Store.TaskCompleted;
                    task.Data["completedtime"] = Store.TaskClock;
                    store.ChargeRender(task);
                    return null;
                }));
            });

            // Marks the user's tasks of the list downloaded.
            app.MapPost("/api/v1/quavera/task/setdownloaded", (List<long> ids, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                int count = 0;
                foreach (var id in ids ?? new List<long>())
                {
                    if (store.ChangeTask(user, id, task => { task.Data["downloaded"] = 1; return null; }) == null)
                    {
                        count++;
                    }
                }
                return count == 0 ? Reply.Error(Store.TaskNotExists, "任务不存在") : Reply.Ok(count);
            });

            // A page of the frames of the user's tasks (filtered by "rendertaskid").
            app.MapPost("/api/v1/quavera/task/renderframe/datatables", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : DataTable(store.FramesOf(user), body ?? new JsonObject());
            });

            // A page of the frames of the tasks of the user's sub-accounts (a task's detail).
            app.MapPost("/api/v1/quavera/task/renderframe/datatables/subaccount", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : DataTable(store.SubuserFramesOf(user), body ?? new JsonObject());
            });

            app.MapPost("/api/v1/quavera/task/renderframe/setdownloaded", (List<long> ids, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var count = store.SetFramesDownloaded(user, ids ?? new List<long>());
                return count == 0 ? Reply.Error(Store.FileNotExists, "帧不存在") : Reply.Ok(count);
            });

            // The size of a result file (of a sub-account's task: "SubUserID").
            app.MapPost("/api/v1/quavera/task/filesize", (FileSizeBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var file = string.IsNullOrEmpty(body?.FilePath) ? null : store.FindResultFile(FilesOwner(store, user, body.SubUserID), body.FilePath);
                return file == null ? Reply.Error(Store.FileNotExists, "文件不存在") : Reply.Ok((long)file.Bytes.Length);
            });

            // A result file (of a sub-account's task: "subid"), whole or the byte range asked for;
            // "<path>.kxhash.json" is the CRC32 (8 lower case hex digits) of each range served of
            // it, by "bytes=a-b".
            app.MapMethods("/api/v1/quavera/task/download/{**path}", new[] { "GET", "HEAD" }, (string path, HttpRequest req, HttpResponse resp) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var owner = FilesOwner(store, user, long.TryParse(req.Query["subid"], out var subId) ? subId : 0);
                const string hashExt = ".kxhash.json";
                if (path.EndsWith(hashExt, StringComparison.OrdinalIgnoreCase))
                {
                    var hashed = store.FindResultFile(owner, path.Substring(0, path.Length - hashExt.Length));
                    var hashes = hashed == null ? null : store.RangeHashesOf(hashed);
                    return hashes == null || hashes.Count == 0 ? Reply.Error(Store.FileNotExists, "文件不存在") : Results.Json(hashes);
                }
                var file = store.FindResultFile(owner, path);
                if (file == null)
                {
                    return Reply.Error(Store.FileNotExists, "文件不存在");
                }
                long total = file.Bytes.Length;
                long start = 0, end = total - 1;
                bool partial = false;
                var range = req.Headers.Range.ToString();
                if (range.StartsWith("bytes=") && range.IndexOf(',') < 0)
                {
                    var parts = range.Substring(6).Split('-');
                    if (long.TryParse(parts[0], out var s) && s < total)
                    {
                        start = s;
                        end = parts.Length > 1 && long.TryParse(parts[1], out var e) ? e : total - 1;
                        partial = true;
                    }
                }
                var key = $"bytes={start}-{end}";
                end = Math.Min(end, total - 1);
                if (req.Method == "HEAD")
                {
                    resp.ContentType = "application/octet-stream";
                    resp.ContentLength = end - start + 1;
                    return Results.Empty;
                }
                var bytes = store.ServeRange(file, start, end, key);
                if (partial)
                {
                    resp.StatusCode = StatusCodes.Status206PartialContent;
                    resp.Headers.ContentRange = $"bytes {start}-{end}/{total}";
                }
                return Results.Bytes(bytes, "application/octet-stream");
            });

            // Test setup: tasks of the user "owner" (an id), each given as its fields (name,
            // status, createtime, mode, ...); the reply is their ids.
            app.MapPost("/stub/tasks", (JsonObject body) =>
            {
                var user = store.GetUser((long?)body?["owner"] ?? 0);
                if (user == null)
                {
                    return Reply.Error(Store.MissingParameter, "用户不存在");
                }
                var ids = new List<long>();
                foreach (var fields in (body["tasks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var task = store.NewTask(user, fields);
                    if (task.Status == Store.TaskRendering)
                    {
                        store.ChangeTask(user, task.Id, t => { t.Data["jobid"] = "J" + t.Id; return null; });
                    }
                    ids.Add(task.Id);
                }
                return Reply.Ok(ids);
            });

            // Test setup: a task's results, {"id", "frames": [{frameindex, status, files: [{name, content (base64)}]}]}.
            app.MapPost("/stub/task/result", (JsonObject body) =>
            {
                return Result(store.SetResults((long?)body?["id"] ?? 0, body?["frames"] as JsonArray ?? new JsonArray()));
            });

            // Test setup: the package uploaded for a task, as base64, and whether it is whole.
            app.MapGet("/stub/task/package", (long id) =>
            {
                var package = store.PackageOf(id);
                return package == null
                    ? Reply.Error(Store.FileNotExists, "没有上传文件")
                    : Reply.Ok(new { name = package.Value.Name, finished = package.Value.Finished, content = Convert.ToBase64String(package.Value.Bytes) });
            });

            // Test setup: the next "count" upload blocks arrive damaged.
            app.MapPost("/stub/task/corruptupload", (JsonObject body) =>
            {
                store.CorruptNextUploads((int?)body?["count"] ?? 1);
                return Reply.Ok(null);
            });

            // Test setup: the next "count" ranges served of the result file "path" arrive damaged.
            app.MapPost("/stub/task/corrupt", (JsonObject body) =>
            {
                return store.CorruptNextRanges((string)body?["path"], (int?)body?["count"] ?? 1) ? Reply.Ok(null) : Reply.Error(Store.FileNotExists, "文件不存在");
            });
        }

        private static JsonNode JsonSerializerNode(Dictionary<string, string> map)
        {
            var node = new JsonObject();
            foreach (var item in map)
            {
                node[item.Key] = item.Value;
            }
            return node;
        }
    }
}
