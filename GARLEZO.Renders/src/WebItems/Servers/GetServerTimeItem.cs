/*
 * Requests the server's time and stores, in the static TimeEqua, its offset from the local clock
 * as converted by GetServerTime, then raises TimeEquaChanged. The repair check adds TimeEqua back
 * to local time to estimate server time.
 */
using System;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.Extends;

namespace GARLEZO.Renders.WebItems.Servers
{
    public class GetServerTimeItem : ApiBasicItemResultData<long>
    {
        public static long TimeEqua { get; private set; }
        public static event EventHandler TimeEquaChanged;
        public GetServerTimeItem()
        {
            Url = "api/v1/misc/time";
            IsGnoreWebException = true;
            Complated += GetServerTimeItem_Complated;
        }
        private void GetServerTimeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<long>> e)
        {
            GetServerTimeItem.TimeEqua = e.ResultData.Data - DateTime.Now.GetServerTime();
            GetServerTimeItem.TimeEquaChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
