/*
 * Changes a task's priority by posting its numeric ID, its job ID and the new Priority value
 * together.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class SetTaskPriorityItem : ApiBasicItemJson<SetTaskPriorityModel>
    {
        public SetTaskPriorityItem()
        {
            Url = "api/v1/quavera/task/setpriority";
        }
    }
    public class SetTaskPriorityModel
    {
        public long ID { get; set; }
        public string JobID { get; set; }
        public int Priority { get; set; }
    }
}
