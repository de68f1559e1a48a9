/*
 * Requests the night-mode settings and reads the reply as a NightModeModel in the base result-data
 * envelope; only the endpoint URL is set here.
 */
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.WebSockets;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class GetNightModeItem : ApiBasicItemResultData<NightModeModel>
    {
        public GetNightModeItem() 
        { 
            Url = "api/v1/quavera/task/nightmode/setting/get";
        }
    }
}
