using SolreRa.Shared.Recorder;

namespace System
{
    public static class ExceptionLogEx
    {
        /// <summary>
        /// Writes msg and the exception (type, message, stack) to the Error log.
        /// </summary>
        public static void LogEx(this Exception ex, string msg)
        {
            Logger.Error.LogFastV(msg, ex?.ToString());
        }
    }
}
