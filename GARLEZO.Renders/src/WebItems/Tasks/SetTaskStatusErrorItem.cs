/*
 * Reports a failure for one or more tasks to the zip file size fail endpoint, sending their ids in
 * one list along with a numeric Type.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Models.Commons;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class SetTaskStatusErrorItem : ApiBasicItemJson<SetTaskStatusErrorModel>
    {
        public SetTaskStatusErrorItem()
        {
            Url = "api/v1/quavera/task/zipfile/size/fail";
        }
    }
    public class SetTaskStatusErrorModel
    {
        public List<long> TaskIds { get; set; }
        public int Type { get; set; }
    }
}
