using SolreRa.Shared.Recorder;
using System;

namespace SolreRa
{
    /// <summary>
    /// Format-style entry points: a message with {0}-style places and its values.
    /// </summary>
    public static class Logger
    {
        public static void Info(string msgFormat, params object[] args)
        {
            Shared.Recorder.Logger.Info.LogFormatV(msgFormat, args);
        }

        public static void Error(string msgFormat, params object[] args)
        {
            Shared.Recorder.Logger.Error.LogFormatV(msgFormat, args);
        }

        public static void Verbose(string msgFormat, params object[] args)
        {
            Shared.Recorder.Logger.Verbose.LogFormatV(msgFormat, args);
        }
    }
}
