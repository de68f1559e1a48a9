// Stand-in for the rendering service (not the real service): the picture client's task calls
// beside TaskRoutes.cs. Whether a task can still be cloned, its clone with other cameras and
// settings, and the stop of a render that saves the image rendered so far; answered from the
// tasks the stand-in holds (Store.Picture.cs).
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
        }
    }
}
