using SolreRa.Shared.Recorder;

namespace System
{
    /// <summary>
    /// Logging from any object into a recorder: a message followed by its values.
    /// </summary>
    public static class ObjectLogEx
    {
        public static void LogFast(this object @this, IRecorder recorder, string msg, params object[] raws)
        {
            recorder.LogFastV(msg, raws);
        }

        public static void Log(this object @this, IRecorder recorder, string msg)
        {
            recorder.Log(msg);
        }

        public static void LogRaw(this object @this, IRecorder recorder, string msg)
        {
            recorder.LogRaw(msg);
        }

        /// <summary>
        /// Into the info log.
        /// </summary>
        public static void Log(this object @this, string msg)
        {
            Logger.Info.Log(msg);
        }

        public static void LogRaw(this object @this, string msg)
        {
            Logger.Info.LogRaw(msg);
        }
    }
}
