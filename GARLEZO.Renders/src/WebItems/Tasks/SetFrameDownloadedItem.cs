/*
 * Posts a list of frame ids to the render frame set-downloaded endpoint.
 */
using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class SetFrameDownloadedItem : ApiBasicItemJson<List<long>>
    {
        public SetFrameDownloadedItem()
        {
            Url = "api/v1/quavera/task/renderframe/setdownloaded";
        }
    }
}
