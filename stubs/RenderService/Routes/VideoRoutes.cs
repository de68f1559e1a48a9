// Stand-in for the rendering service (not the real service): the video client's call beside
// TaskRoutes.cs, the live preview of a frame being rendered, answered from the frames the stand-in
// holds (Store.Video.cs). The /stub/ route lets a test put a frame being rendered on a task.
namespace RenderService
{
    public static class VideoRoutes
    {
        /// <summary>
        /// The frame asked for: the job (or light job) and its task that renders the frame.
        /// </summary>
        public class SnapshotBody
        {
            public string JobId { get; set; }
            public long FrameTaskId { get; set; }
        }

        public static void MapVideoRoutes(this WebApplication app, Store store)
        {
            // Progress and image so far of a frame being rendered: {"jobid", "frametaskid"}.
            app.MapPost("/api/v1/quavera/task/video/snapshot", (SnapshotBody body, HttpRequest req) =>
            {
                var user = store.SessionUser(req);
                if (user == null)
                {
                    return Reply.Error(Store.NotLogin, "未登录");
                }
                var error = store.Snapshot(user, body?.JobId, body?.FrameTaskId ?? 0, out var preview);
                return error == null ? Reply.Ok(preview) : Reply.Error(error.Value.Code, error.Value.Msg);
            });

            // Test setup: a frame being rendered, {"id" (the task), "frameindex", "taskid" (the
            // job's task rendering it), "progress", "snapshot" (the image so far, base64; optional)}.
            app.MapPost("/stub/task/rendering", (System.Text.Json.Nodes.JsonObject body) =>
            {
                var snapshot = (string)body?["snapshot"];
                var error = store.SetRenderingFrame((long?)body?["id"] ?? 0, (int?)body?["frameindex"] ?? 0, (long?)body?["taskid"] ?? 0,
                    (string)body?["progress"], snapshot == null ? null : Convert.FromBase64String(snapshot));
                return error == null ? Reply.Ok(null) : Reply.Error(error.Value.Code, error.Value.Msg);
            });
        }
    }
}
