namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;
    using System.Threading.Tasks;

    /// <summary>
    /// Signs in with the LoginModel in SendData. The reply sets the session cookie "Session",
    /// which the web base keeps and sends with the later calls.
    /// </summary>
    public class LoginItem : ApiBasicItemJson<LoginModel>
    {
        /// <summary>
        /// Set when the user cancels this attempt. It is never sent; the login window's handlers
        /// ignore the result of a cancelled attempt.
        /// </summary>
        public bool IsCancel { get; set; }

        public LoginItem()
        {
            this.Url = "api/v1/aaa/login";
            this.Complated += this.LoginItem_Complated;
        }

        /// <summary>
        /// Waits until the last logout call has ended, so that it cannot end the session this
        /// login opens. Cancel when the attempt was cancelled meanwhile, otherwise Pass.
        /// </summary>
        public async Task<LoginCondition> WaitIfCondition()
        {
            while (!LogoutItem.LogoutCall.IsCompleted && !this.IsCancel)
            {
                await Task.WhenAny(LogoutItem.LogoutCall, Task.Delay(100));
            }
            return this.IsCancel ? LoginCondition.Cancel : LoginCondition.Pass;
        }

        /// <summary>
        /// A new session has begun: a session the service ends from now on is logged in again.
        /// </summary>
        private void LoginItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            LogoutItem.LogoutComplate = false;
            ApiBasic.S_LoginnedUserName = this.SendData.Username;
        }
    }
}
