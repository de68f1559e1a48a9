using System;

namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// Log lines of the services: to the Info log, or to a recorder of Logger named by the
    /// caller.
    /// </summary>
    public static class LoggerS
    {
        public static void Info(string msg, params object[] args)
        {
            LogS.Write(Logger.Info, msg, args);
        }

        /// <summary>
        /// The message, then the values as one raw body joined with ';'.
        /// </summary>
        public static void LogFastV(IRecorder recorder, string msg, params object[] raws)
        {
            recorder.LogFastV(msg, raws);
        }

        /// <summary>
        /// A message with {0}-style places and its values.
        /// </summary>
        public static void LogFormatV(IRecorder recorder, string msgFormat, params object[] args)
        {
            recorder.LogFormatV(msgFormat, args);
        }
    }
}
