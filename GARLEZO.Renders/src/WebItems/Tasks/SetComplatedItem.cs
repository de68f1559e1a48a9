/*
 * Marks a task complete by posting its numeric id and job id under the lowercase keys id and
 * jobid.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class SetComplatedItem : ApiBasicItemJson<ComplateModel>
    {
        public SetComplatedItem()
        {
            Url = "api/v1/quavera/task/complete";
        }
    }
    public class ComplateModel
    {
        public long id { get; set; }
        public string jobid { get; set; }
    }
}
