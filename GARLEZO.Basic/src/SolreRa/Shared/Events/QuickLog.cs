/*
 * Writes two fixed-form verbose log entries: a startup report built from several LogBodyModel
 * parts and sent in one call, and a separator line that is attributed to whoever called it.
 */
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace SolreRa.Shared.Events
{
    /// <summary>
    /// 一些快捷的打印
    /// </summary>
    public class QuickLog
    {
        /// <summary>
        /// 带有用户开始使用软件的记录
        /// </summary>
        public static void StartupRecord()
        {
            // The parts are collected and logged together so the report stays one entry; the
            // command line goes in as a raw part.
            List<LogBodyModel> logs = new List<LogBodyModel>();
            var version = Assembly.GetEntryAssembly().GetName().Version;
            var format = "app startted\r\nAppVersion:\t{0}\r\nOSVersion:\t{1}\r\nLangague:\t{2}\r\n.netfx:\t{3}";
            logs.Add(new LogBodyModel(format,
            version.ToString(), Environment.OSVersion.VersionString, CultureInfo.CurrentCulture.Name,
                AppDomain.CurrentDomain.SetupInformation.TargetFrameworkName));
            // Build time comes from the entry assembly's version. Build counts days and Revision
            // counts two-second steps past the base date, so Build 100 with Revision 1800 gives
            // 100 days and one hour past it.
            var dt = new DateTime(2000, 1, 1) + TimeSpan.FromDays(version.Build) + TimeSpan.FromSeconds(version.Revision * 2);

            logs.Add(new LogBodyModel("\r\nbuildtime: " + dt.ToString()));

            logs.Add(new LogBodyModel("\r\ncommand:"));
            logs.Add(new LogBodyModel(true, Environment.CommandLine));


            Recorder.Logger.Verbose.LogModelListV(logs);
        }

        /// <summary>
        /// 会打印一条横线在日志列表中
        /// </summary>
        public static void LineRecord([System.Runtime.CompilerServices.CallerMemberName] string memName = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNo = -1, [System.Runtime.CompilerServices.CallerFilePath] string path = null)
        {
            // The caller-info parameters are passed through unchanged, so the entry names the
            // calling member, line and file rather than this method.
            Recorder.Logger.Verbose.Log("==================================================================", memName, lineNo, path);
        }
    }
}
