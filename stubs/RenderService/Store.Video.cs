// Stand-in for the rendering service (not the real service): the video client's live preview of
// a frame being rendered. A frame of a rendering task is rendered by a task of the task's job
// (the frame's "taskid"); the service answers the progress of that render and the image made so
// far. The stand-in does not render: a test puts a frame being rendered, its progress and its
// image so far on a task through a /stub/ route.
using System.Text.Json.Nodes;

namespace RenderService
{
    public partial class Store
    {
        /// <summary>
        /// Frame status of a frame being rendered (the client previews these live).
        /// </summary>
        public const int FrameRendering = 4;

        /// <summary>
        /// The image rendered so far of a frame, by the frame's id.
        /// </summary>
        private readonly Dictionary<long, byte[]> snapshots = new Dictionary<long, byte[]>();

        /// <summary>
        /// Puts a frame being rendered on the task: its index, the job's task that renders it, the
        /// progress text and the image so far (none yet: null). A frame of that index is replaced.
        /// </summary>
        public (int Code, string Msg)? SetRenderingFrame(long id, int frameIndex, long frameTaskId, string progress, byte[] snapshot)
        {
            lock (sync)
            {
                var task = tasks.FirstOrDefault(m => m.Id == id);
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                task.Frames.RemoveAll(m => (int)m["frameindex"] == frameIndex);
                var frameId = ++lastFrameId;
                task.Frames.Add(new JsonObject
                {
                    ["id"] = frameId,
                    ["frameindex"] = frameIndex,
                    ["status"] = FrameRendering,
                    ["rendertaskid"] = id,
                    ["taskid"] = frameTaskId,
                    ["progress"] = progress,
                    ["datacenter"] = (int)task.Data["datacenter"],
                    ["server"] = (int)task.Data["server"],
                    ["files"] = new JsonArray(),
                });
                if (snapshot != null)
                {
                    snapshots[frameId] = snapshot;
                }
                return null;
            }
        }

        /// <summary>
        /// The preview of the frame the job's task frameTaskId renders, of a task of the user:
        /// its progress and the image so far (base64, "" when there is none yet). The job must be
        /// the user's (8 otherwise) and the frame one it renders now (2 otherwise).
        /// </summary>
        public (int Code, string Msg)? Snapshot(UserRecord user, string jobId, long frameTaskId, out JsonObject preview)
        {
            preview = null;
            lock (sync)
            {
                var task = string.IsNullOrEmpty(jobId) ? null : tasks.FirstOrDefault(m => m.Owner == user.Id
                    && ((string)m.Data["jobid"] == jobId || (string)m.Data["lightjobid"] == jobId));
                if (task == null)
                {
                    return (TaskNotExists, "任务不存在");
                }
                var frame = task.Frames.FirstOrDefault(m => (int?)m["status"] == FrameRendering && (long?)m["taskid"] == frameTaskId);
                if (frame == null)
                {
                    return (FileNotExists, "帧不在渲染中");
                }
                preview = new JsonObject
                {
                    ["progress"] = (string)frame["progress"] ?? "",
                    ["snapshort"] = snapshots.TryGetValue((long)frame["id"], out var image) ? Convert.ToBase64String(image) : "",
                };
                return null;
            }
        }
    }
}
