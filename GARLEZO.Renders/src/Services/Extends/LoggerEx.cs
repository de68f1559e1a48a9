/*
 * Extends any object with a verbose log call that forwards to System.LoggerEx.LogInfo only while
 * ClientConfigController.OutputVerboseLog is set.
 */
using GARLEZO.Renders.Services.WebSockets;
using System.Runtime.CompilerServices;

namespace GARLEZO.Renders.Services.Extends {
    public static class LoggerEx {
        /// <summary>
        /// The compiler fills the caller-info parameters at each call site, so the forwarded
        /// location is the original caller's, not this method's.
        /// </summary>
        public static void LogVerbose(this object obj, string logContent,
            [CallerFilePath] string fileName = null,
            [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNo = 0) {
            if(ClientConfigController.OutputVerboseLog) {
                System.LoggerEx.LogInfo(obj, logContent, fileName, member, lineNo);
            }
        }
    }
}
