/*
 * Carries a created task's name and new id, an error code and message, its group, camera, layer
 * and take, data center and server numbers, a day index and a creation time.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class TaskCreateCompleteModel
    {
        public string TaskName { get; set; }
        public long NewId { get; set; }
        public int Error { get; set; }
        public string ErrorMsg { get; set; }
        public string TaskGroup { get; set; }
        public string Camera { get; set; }
        public string Layer { get; set; }
        public string Take { get; set; }
        public int DataCenter { get; set; }
        public int Server { get; set; }
        public int CreateDayIndex { get; set; }
        public long CreateTime { get; set; }
    }
}
