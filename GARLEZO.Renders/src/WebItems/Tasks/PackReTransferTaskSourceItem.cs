/*
 * Asks the server to pack a task's source files, posting the task id as "taskid" and reading back
 * the packed file's path and size from the snake_case keys file_path and file_size.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class PackReTransferTaskSourceItem : ApiBasicItemJson<PackResultModel, PackTaskIdModel>
    {
        public int TimeoutCount { get;set; }
        public PackReTransferTaskSourceItem()
        {
            Url = "api/v1/quavera/task/sourcefile/pack";
        }
    }

    public class PackTaskIdModel
    {
        public long taskid { get; set; }
    }

    public class PackResultModel
    {
        public string file_path { get; set; }
        public long file_size { get; set; }
    }
}
