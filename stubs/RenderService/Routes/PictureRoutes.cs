// Stand-in for the rendering service (not the real service): the picture client's task calls
// beside TaskRoutes.cs. Whether a task can still be cloned, its clone with other cameras and
// settings, the stop of a render that saves the image rendered so far, the mailing of its results,
// an AI extend job of its image, the preview of the image being rendered (whole, or as the blocks
// of a frame: here one block), answered from the tasks the stand-in holds (Store.Picture.cs); and
// the service's JSON files by path (the software and version tree), as /stub/static puts them.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace RenderService
{
    public static class PictureRoutes
    {
        public class IdBody
        {
            public long Id { get; set; }
        }

        public class JobBody
        {
            public long ID { get; set; }
            public string JobId { get; set; }
        }

        public class CameraBody
        {
            public string Name { get; set; }
            public string Note { get; set; }
            public string Size { get; set; }
        }

        public class CloneBody
        {
            public long Id { get; set; }
            public List<CameraBody> Cameras { get; set; }
            public Dictionary<string, string> Properties { get; set; }
        }

        public class MailBody
        {
            public long Id { get; set; }
            public string Format { get; set; }
            public string EMail { get; set; }
            public bool AutoDownload { get; set; }
            public string SendType { get; set; }
        }

        public class AiExtendBody
        {
            public long Id { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public bool AoEnable { get; set; }
            public bool ColorEnable { get; set; }
            public bool MtlEnable { get; set; }
        }

        public class SnapshotBody
        {
            public long RenderTaskId { get; set; }
            public string Image { get; set; }
        }

        public class JsonFileBody
        {
            [JsonPropertyName("filepath")]
            public string FilePath { get; set; }
        }

        private static IResult Result((int Code, string Msg)? error, object data = null)
        {
            return error == null ? Reply.Ok(data) : Reply.Error(error.Value.Code, error.Value.Msg);
        }

        private static IResult NotLogin() => Reply.Error(Store.NotLogin, "未登录");

        public static void MapPictureRoutes(this WebApplication app, Store store)
        {
            // Whether the user's task {"Id"} still has its files: code 2 when they are gone, 8
            // when the task is.
            app.MapPost("/api/v1/quavera/task/exist", (IdBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Result(store.TaskFilesKept(user, body?.Id ?? 0));
            });

            // New tasks from the files of the user's task {"Id", "Cameras", "Properties"}, one per
            // camera; the reply is their ids.
            app.MapPost("/api/v1/quavera/task/clone", (CloneBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var cameras = body?.Cameras?.Select(m => (m.Name, m.Note, m.Size)).ToList();
                var error = store.CloneTask(user, body?.Id ?? 0, cameras, body?.Properties, out var ids);
                return Result(error, ids);
            });

            // Stops a rendering task to save the image rendered so far: {"JobId", "ID"}, the task
            // id also as "taskid" in the query.
            app.MapPost("/api/v1/quavera/task/render/stop", (JobBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var id = body?.ID ?? 0;
                if (id == 0)
                {
                    long.TryParse(req.Query["taskid"], out id);
                }
                return Result(store.StopToSave(user, id, body?.JobId));
            });

            // Mails the results of the user's task {"Id", "EMail", "Format", "AutoDownload",
            // "SendType"} once it is rendered.
            app.MapPost("/api/v1/quavera/task/email", (MailBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                return user == null ? NotLogin() : Result(store.MailResults(user, body?.Id ?? 0, body?.EMail, body?.Format, body?.AutoDownload ?? false, body?.SendType));
            });

            // An AI extend job of the result image of the user's task; the reply is its id.
            app.MapPost("/api/v1/quavera/task/ai/extend/create", (AiExtendBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var error = store.NewAiExtend(user, body?.Id ?? 0, body?.Width ?? 0, body?.Height ?? 0, body?.AoEnable ?? false, body?.ColorEnable ?? false, body?.MtlEnable ?? false, out var id);
                return Result(error, id);
            });

            // The preview of the user's task {"RenderTaskId", "Image"}: {"snapshot" (base64, ""
            // while there is no image yet), "progress"}.
            app.MapPost("/api/v1/quavera/task/preview/snapshot", (SnapshotBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var error = store.PreviewOf(user, body?.RenderTaskId ?? 0, null, out var image, out var progress);
                return Result(error, new Dictionary<string, string> { ["snapshot"] = image == null ? "" : Convert.ToBase64String(image), ["progress"] = progress ?? "" });
            });

            // The blocks rendered so far of a frame ("taskid", "frameindex"): the stand-in renders a
            // frame as one block, its image so far, in the task's render size.
            app.MapGet("/api/v1/quavera/task/render/process", (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                long.TryParse(req.Query["taskid"], out var id);
                int? frameIndex = int.TryParse(req.Query["frameindex"], out var f) ? f : null;
                var error = store.PreviewOf(user, id, frameIndex, out var image, out _);
                var props = store.FindTask(user, id)?.Data["properties"] as JsonObject;
                return Result(error, new
                {
                    BlockCount = 1,
                    Width = int.TryParse(props?["renderwidth"]?.ToString(), out var w) ? w : 0,
                    Height = int.TryParse(props?["renderheight"]?.ToString(), out var h) ? h : 0,
                    Blocks = image == null ? new object[0] : new object[] { new { Index = 0, Image = Convert.ToBase64String(image) } },
                });
            });

            // A JSON file of the service by its path {"filepath"}, as text: code 2 until
            // /stub/static has put it.
            app.MapPost("/api/v1/quavera/task/json/get", (JsonFileBody body, HttpRequest req) =>
            {
                if (store.SessionUser(req) == null)
                {
                    return NotLogin();
                }
                return store.TryGetStaticFile(body?.FilePath?.TrimStart('/') ?? "", out var data)
                    ? Reply.Ok(data.ToJsonString()) : Reply.Error(Store.FileNotExists, "文件不存在");
            });
        }
    }
}
