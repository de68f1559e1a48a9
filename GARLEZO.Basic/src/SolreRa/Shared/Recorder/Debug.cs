using System;

namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// Trace lines of the screens (what a user did to which task); they go to the Info log, as the
    /// Debug recorder writes nothing.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Setting a text writes it as one log line.
        /// </summary>
        public static string LogLineEx
        {
            set
            {
                Logger.Info.LogV(value);
            }
        }

        public static void LogEx(string msg, params object[] args)
        {
            LogS.Write(Logger.Info, msg, args);
        }
    }
}
