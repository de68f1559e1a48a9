namespace GARLEZO.Renders.WebItems.Profiles
{
    using GARLEZO.Basic.Services.WebApis;
    using System.Threading.Tasks;

    /// <summary>
    /// Ends the session of the "Session" cookie on the service.
    /// </summary>
    public class LogoutItem : ApiBasicItemSimple
    {
        /// <summary>
        /// True from a logout until the next successful login. While it is true a session that the
        /// service ends is not logged in again (KillController).
        /// </summary>
        public static bool LogoutComplate { get; internal set; }

        /// <summary>
        /// The last logout call; LoginItem.WaitIfCondition waits for it to end.
        /// </summary>
        internal static Task LogoutCall { get; private set; } = Task.CompletedTask;

        public LogoutItem()
        {
            this.Url = "api/v1/aaa/logout";
        }

        /// <summary>
        /// Marks the logout first, since the service may report the ended session before the
        /// reply arrives, then sends the call. The task ends with the call.
        /// </summary>
        public static Task Logout()
        {
            LogoutComplate = true;
            return LogoutCall = new LogoutItem().StartAsync();
        }
    }
}
