/*
 * Stops a render so it can be saved, posting a HandleJobIdModel body. UserId and TaskId read and
 * write the request parameters "userid" and "taskid", and the request timeout is set to 60000.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class StopTaskToSaveItem : ApiBasicItemJson<HandleJobIdModel>
    {
        public string UserId { get => GetParamter("userid"); set => SetParamter("userid", value); }
        public string TaskId { get => GetParamter("taskid"); set => SetParamter("taskid", value); }
        public StopTaskToSaveItem()
        {
            Url = "api/v1/quavera/task/render/stop";
            RequestTimeout = 60 * 1000;
        }
    }
}
