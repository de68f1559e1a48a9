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
    }
}
