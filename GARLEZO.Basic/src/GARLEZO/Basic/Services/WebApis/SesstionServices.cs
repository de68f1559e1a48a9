using System;

namespace GARLEZO.Basic.Services.WebApis
{
    /// <summary>
    /// 登录过期处理: the client registers how to log in again, and a lost session calls it.
    /// </summary>
    public static class SesstionServices
    {
        private static Action relogin;

        public static void InitSesstion(Action reloginAction)
        {
            relogin = reloginAction;
        }

        public static void DoRelogin()
        {
            relogin?.Invoke();
        }
    }
}
