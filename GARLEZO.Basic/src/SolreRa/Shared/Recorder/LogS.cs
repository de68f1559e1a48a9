using System;

namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// Short forms of the screens' log lines: a message and the values that go with it, written
    /// to the Info or Error log of Logger (the values as one raw body joined with ';').
    /// </summary>
    public static class LogS
    {
        public static void Info(string msg, params object[] args)
        {
            Write(Logger.Info, msg, args);
        }

        /// <summary>
        /// As Info; used for the lines of a notice shown to the user.
        /// </summary>
        public static void InfoEx(string msg, params object[] args)
        {
            Write(Logger.Info, msg, args);
        }

        public static void Error(string msg, params object[] args)
        {
            Write(Logger.Error, msg, args);
        }

        internal static void Write(IRecorder recorder, string msg, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                recorder.LogV(msg);
            }
            else
            {
                recorder.LogFastV(msg, args);
            }
        }
    }
}
