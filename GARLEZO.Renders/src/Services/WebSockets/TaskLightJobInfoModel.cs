/*
 * Adds to the inherited ID a light job's status, its start and completion times, a rendering chunk
 * count and a frame count.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class TaskLightJobInfoModel : TaskBasicModel
    {
        public int LightJobStatus { get; set; }
        public long LightJobStartTime { get; set; }
        public long LightJobCompletedTime { get; set; }
        public int LightJobRenderingChunks { get; set; }
        public int LightJobFrameCount { get; set; }
    }
}
