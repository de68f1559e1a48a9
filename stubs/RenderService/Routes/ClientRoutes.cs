// Stand-in for the rendering service (not the real service): the calls of the client's shared
// screens beside the tasks. The source pack of a task (a zip that the task download route then
// serves) and the charge of a source download; the picture upload of support mails and the
// pictures it answers by URL; the feedback pictures and the feedback. All are answered from the
// data the stand-in holds (Store.Client.cs). The /stub/ routes let a test give a task its source
// package and read the charges and the feedback kept.
using System.Text.Json.Nodes;

namespace RenderService
{
    public static class ClientRoutes
    {
        public class PackBody
        {
            public long TaskId { get; set; }
        }

        private static IResult NotLogin() => Reply.Error(Store.NotLogin, "未登录");

        private static async Task<(string Field, string Name, byte[] Bytes)[]> ReadFiles(HttpRequest req)
        {
            if (!req.HasFormContentType)
            {
                return new (string, string, byte[])[0];
            }
            var form = await req.ReadFormAsync();
            var files = new List<(string, string, byte[])>();
            foreach (var file in form.Files)
            {
                var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                files.Add((file.Name, file.FileName, ms.ToArray()));
            }
            return files.ToArray();
        }

        public static void MapClientRoutes(this WebApplication app, Store store)
        {
            // Packs the source package of the user's task {"taskid"}: the zip's path (for
            // api/v1/quavera/task/download) and size.
            app.MapPost("/api/v1/quavera/task/sourcefile/pack", (PackBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                if ((body?.TaskId ?? 0) <= 0)
                {
                    return Reply.Error(Store.MissingParameter, "缺少参数 taskid");
                }
                var error = store.PackSource(user, body.TaskId, out var path, out var size);
                return error == null ? Reply.Ok(new { file_path = path, file_size = size }) : Reply.Error(error.Value.Code, error.Value.Msg);
            });

            // Charges a finished source download of the user's task {"TaskId"} to the balance of
            // the client type (header x-client-type): the task's number of charges.
            app.MapPost("/api/v1/quavera/task/downloadpay", (PackBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var error = store.PaySourceDownload(user, body?.TaskId ?? 0, int.TryParse(req.Headers["x-client-type"], out var type) ? type : 0, out var count);
                return error == null ? Reply.Ok(count) : Reply.Error(error.Value.Code, error.Value.Msg);
            });

            // A picture of a support mail, the form file "File": answers the URL it is served at.
            app.MapPost("/client/mail/user/image", async (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var file = (await ReadFiles(req)).FirstOrDefault(m => m.Field == "File");
                if (file.Bytes == null || file.Bytes.Length == 0)
                {
                    return Reply.Error(Store.MissingParameter, "缺少图片");
                }
                var image = store.AddImage(user, file.Name, file.Bytes);
                return Reply.Ok($"{req.Scheme}://{req.Host}/client/mail/image/{image.Id}{Path.GetExtension(file.Name)}");
            });

            app.MapGet("/client/mail/image/{name}", (string name) =>
            {
                var image = long.TryParse(Path.GetFileNameWithoutExtension(name), out var id) ? store.GetImage(id) : null;
                if (image == null)
                {
                    return Results.NotFound();
                }
                var ext = Path.GetExtension(image.Name).ToLowerInvariant();
                return Results.Bytes(image.Bytes, ext == ".png" ? "image/png" : ext == ".bmp" ? "image/bmp" : "image/jpeg");
            });

            // The pictures of a feedback, the form files File0, File1...: answers [{key, id}], the
            // field and the picture's id, in the order sent.
            app.MapPost("/api/v1/pay/feedback/img", async (HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var files = await ReadFiles(req);
                if (files.Length == 0)
                {
                    return Reply.Error(Store.MissingParameter, "缺少图片");
                }
                return Reply.Ok(files.Select(m => new { key = m.Field, id = store.AddImage(user, m.Name, m.Bytes).Id }).ToList());
            });

            // A feedback (type 0) or complaint (type 1) of the user, with the ids of its pictures.
            app.MapPost("/api/v1/pay/feedback/add", (JsonObject body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return NotLogin();
                }
                var error = store.AddFeedback(user, body ?? new JsonObject(), out var id);
                return error == null ? Reply.Ok(id) : Reply.Error(error.Value.Code, error.Value.Msg);
            });

            // Test setup: a task's whole source package, {"id", "name", "content" (base64)}.
            app.MapPost("/stub/task/source", (JsonObject body) =>
            {
                var error = store.SetPackage((long?)body?["id"] ?? 0, (string)body?["name"], Convert.FromBase64String((string)body?["content"] ?? ""));
                return error == null ? Reply.Ok(null) : Reply.Error(error.Value.Code, error.Value.Msg);
            });

            // Test setup: how many source downloads of the task ("id") were charged.
            app.MapGet("/stub/task/sourcepays", (long id) => Reply.Ok(store.SourceDownloadPays(id)));

            // Test setup: the feedback the user ("username") sent, with its pictures' names and sizes.
            app.MapGet("/stub/feedbacks", (string username) => Reply.Ok(store.FeedbacksOf(username)));
        }
    }
}
