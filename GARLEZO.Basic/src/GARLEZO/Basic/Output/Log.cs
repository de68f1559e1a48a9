using SolreRa.Shared.Recorder;
using System;

namespace GARLEZO.Basic.Output
{
    /// <summary>
    /// Short forms of the recorder's LogFastV: a message followed by its values.
    /// </summary>
    public static class Log
    {
        public static void Fast(IRecorder recorder, string msg, params object[] raws)
        {
            recorder.LogFastV(msg, raws);
        }

        public static void FastV(IRecorder recorder, string msg, params object[] raws)
        {
            recorder.LogFastV(msg, raws);
        }
    }
}
