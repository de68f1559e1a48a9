/*
 * Posts a list of task ids to the task-level set-downloaded endpoint, the task counterpart of the
 * frame version.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class SetTaskDownloadedItem : ApiBasicItemJson<List<long>>
    {
        public SetTaskDownloadedItem()
        {
            Url = "api/v1/quavera/task/setdownloaded";
        }
    }
}
