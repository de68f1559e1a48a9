using GARLEZO.Basic.Services.App;
using System;
using System.Windows;

namespace GARLEZO.Basic.Services.Extends
{
    /// <summary>
    /// The running application as the IApp shell.
    /// </summary>
    public static class IAppEx
    {
        public static IApp GetIApp(this Application app)
        {
            return app as IApp;
        }

        /// <summary>
        /// Version of the application's own assembly.
        /// </summary>
        public static Version GetLocalVersion(Application app)
        {
            return app.GetType().Assembly.GetName().Version;
        }
    }
}
