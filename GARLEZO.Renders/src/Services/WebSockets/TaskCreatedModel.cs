/*
 * Adds to the inherited ID a creation time, a group, camera, layer and take, data center and
 * server numbers, a day index, a name and a clone flag.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class TaskCreatedModel : TaskBasicModel
    {
        public long CreateTime { get; set; }
        public string TaskGroup { get; set; }
        public string Camera { get; set; }
        public string Layer { get; set; }
        public string Take { get; set; }
        public int DataCenter { get; set; }
        public int Server { get; set; }
        public int CreateDayIndex { get; set; }
        public string Name { get; set; }
        public bool IsClone { get; set; }
    }
}
