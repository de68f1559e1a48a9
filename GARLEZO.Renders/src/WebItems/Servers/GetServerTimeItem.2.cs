/*
 * Fetches the server clock and keeps in the static TimeEqua its offset from the local clock
 * converted by GetServerTime, then raises TimeEquaChanged.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using System;

namespace GARLEZO.Renders.WebItems.Servers
{
    public class GetServerTimeItem : ApiBasicItemResultData<long>
    {
        public static long TimeEqua { get; private set; }

        public static event EventHandler TimeEquaChanged;

        public GetServerTimeItem() {
            Url = "api/v1/misc/time";
            IsGnoreWebException = true;
            Complated += GetServerTimeItem_Complated;
        }

        private void GetServerTimeItem_Complated(object sender, ApiEventArgs<ApiResultBasic<long>> e)
        {
            // Worked example: the server returns 1000 and the local value is 990, so TimeEqua is
            // 10. Adding TimeEqua to a later local reading gives server time.
            TimeEqua = e.ResultData.Data - DateTime.Now.GetServerTime();
            TimeEquaChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
