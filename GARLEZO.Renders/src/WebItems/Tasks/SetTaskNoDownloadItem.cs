/*
 * Posts a single task id, wrapped in IdModel, to the endpoint that marks the task as not to be
 * downloaded.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class SetTaskNoDownloadItem: ApiBasicItemJson<IdModel>
    {
        public SetTaskNoDownloadItem()
        {
            Url = "api/v1/quavera/task/setdontdownload";
        }
    }
}
