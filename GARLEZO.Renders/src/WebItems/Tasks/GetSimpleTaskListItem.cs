/*
 * Sends a list of task ids to the task get endpoint and receives the matching tasks as a list of
 * RenderTaskModel; only the URL is configured.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetSimpleTaskListItem : ApiBasicItemJson<List<RenderTaskModel>, List<long>>
    {
        public GetSimpleTaskListItem()
        {
            Url = "api/v1/quavera/task/get";
        }
    }
}
