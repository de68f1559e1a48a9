/*
 * Adds to the inherited ID total and completed frame counts, start and complete times, queued and
 * rendering chunk counts, and a job id.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class TaskRenderingInfoModel : TaskBasicModel
    {
        public int FrameCount { get; set; }
        public int FrameCompleted { get; set; }
        public long StartTime { get; set; }
        public long CompleteTime { get; set; }
        public int QueuedChunks { get; set; }
        public int RenderingChunks { get; set; }
        public string JobId { get; set; }
    }
}
