/*
 * Fetches the current user's profile, sharing one in-flight call and one cached result across all
 * instances through static fields. StartReal returns the cached result if the last successful call
 * ended less than 10 seconds ago. Otherwise it starts the base call, unless one is already
 * running, and then polls every 50 ms on a worker thread until a handler clears Calling. The
 * Complated handler caches the result, records the end time, computes FillAllInfos and raises
 * InfoComplated. The Errored and Exception handlers clear the flag and the cache, so waiters get
 * null.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class GetUserInfoItem : ApiBasicItemResultData<UserInfoModel>
    {
        /// <summary>
        /// Set after base.Start and cleared by each of the three handlers. The polling loop in
        /// StartReal waits on this flag.
        /// </summary>
        private static bool Calling = false;

        private static DateTime lastCallEndTime = DateTime.MinValue;

        private static ApiResultBasic<UserInfoModel> CallResult = null;


        public static bool FillAllInfos { get; private set; } = false;

        public static event EventHandler InfoComplated;

        public GetUserInfoItem()
        {
            this.Url = "api/v1/aaa/user/self";
            this.Complated += this.GetUserInfoItem_Complated;
            this.Errored += this.GetUserInfoItem_Errored;
            this.Exception += this.GetUserInfoItem_Exception;
        }

        private void GetUserInfoItem_Exception(object sender, ApiExceptionArgs e)
        {
            Calling = false;
            CallResult = null;
        }

        private void GetUserInfoItem_Errored(object sender, ApiEventArgs<ApiResultBasic<UserInfoModel>> e)
        {
            Calling = false;
            CallResult = null;
        }

        public async Task<ApiResultBasic<UserInfoModel>> StartReal()
        {
            // Example: if the last completed call ended 7 seconds ago, the gap is under 10
            // seconds, so the cached CallResult is returned without a request. That value is null
            // if an error or exception handler has cleared it since.
            if (DateTime.Now - lastCallEndTime < TimeSpan.FromSeconds(10))
            {
                return CallResult;
            }

            // A caller that arrives while a call is running skips Start and simply joins the wait
            // below.
            if (Calling == false)
            {
                base.Start();
                Calling = true;
            }

            return await Task.Run(() =>
            {
                while (Calling)
                {
                    System.Threading.Thread.Sleep(50);
                }
                return CallResult;
            });
        }

        private void GetUserInfoItem_Complated(object sender, ApiEventArgs<ApiResultBasic<UserInfoModel>> e)
        {
            // Ensures Properties is non-null for anyone reading the cached result.
            if (e.ResultData.Data.Properties == null)
            {
                e.ResultData.Data.Properties = new Dictionary<string, string>();
            }
            Calling = false;
            CallResult = e.ResultData;
            lastCallEndTime = DateTime.Now;

            SolreRa.Shared.Recorder.Logger.Info.Log("callend");
            // True only when all five text fields are non-empty and SoftwaresUsed is non-null. An
            // empty list still counts as filled.
            FillAllInfos = !string.IsNullOrEmpty(e.ResultData.Data.FullName) && !string.IsNullOrEmpty(e.ResultData.Data.Company)
                && !string.IsNullOrEmpty(e.ResultData.Data.Industry) && !string.IsNullOrEmpty(e.ResultData.Data.Position)
                && !string.IsNullOrEmpty(e.ResultData.Data.Weixin) && e.ResultData.Data.SoftwaresUsed != null;
            InfoComplated?.Invoke(this, EventArgs.Empty);
        }
    }
}
