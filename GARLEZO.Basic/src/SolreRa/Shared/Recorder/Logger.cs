/*
 * Static entry points that each return a recorder from LoggerRecorder for a log level. LoggerArgs
 * turns arbitrary arguments into strings, with null shown as "null", and cuts each one to
 * SolreRaConst.MaxLogContentLength.
 */
using SolreRa.Shared.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;

namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// Info, Error, Warn and Verbose all make the same GetRecorder call. Crash differs only in
    /// passing syncWhenNearCrash as false, and Debug and Test use recorders of their own.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// 记录 Debug 日志
        /// </summary>
        public static IRecorder Debug { get { return LoggerRecorder.GetDebudRecorder(); } }
        /// <summary>
        /// 向文件中保存 Info 日志
        /// </summary>
        public static IRecorder Info { get { return LoggerRecorder.GetRecorder(); } }
        /// <summary>
        /// 向文件中保存 Error 日志
        /// </summary>
        public static IRecorder Error { get { return LoggerRecorder.GetRecorder(); } }
        /// <summary>
        /// 向文件中保存 Warn 日志
        /// </summary>
        public static IRecorder Warn { get { return LoggerRecorder.GetRecorder(); } }
        /// <summary>
        /// 向文件中保存 Verbose 日志
        /// </summary>
        public static IRecorder Verbose { get { return LoggerRecorder.GetRecorder(); } }
        /// <summary>
        /// 向文件中保存 Crash 日志
        /// </summary>
        public static IRecorder Crash { get { return LoggerRecorder.GetRecorder(syncWhenNearCrash: false); } }

        /// <summary>
        /// 记录 Test 日志
        /// </summary>
        public static IRecorder Test { get { return LoggerRecorder.GetTestRecorder(); } }
    }
    /// <summary>
    /// Converts its constructor arguments once and keeps the resulting strings in Args.
    /// </summary>
    public sealed class LoggerArgs
    {
        internal string[] Args { get; private set; }
        public LoggerArgs(params object[] args)
        {
            Args = ChangeParams(args);
        }

        /// <summary>
        /// A null array returns null rather than an empty array. Otherwise each element gives
        /// exactly one string, in the same order as the input.
        /// </summary>
        internal static string[] ChangeParams(object[] args)
        {
            if (args == null)
                return null;
            List<string> texts = new List<string>();
            foreach (var item in args)
            {
                string text;
                // A null element becomes the text "null", so it is not dropped and it leaves no
                // gap in the output.
                if (item == null)
                {
                    text = "null";
                }
                else
                {
                    if (item is string)
                    {
                        text = item as string;
                    }
                    else
                    {
                        // ToString may return null, which is why the length check below tests for
                        // null first; such an entry is added as null.
                        text = item.ToString();
                    }
                }

                #region 截断

                // Text of exactly MaxLogContentLength characters is kept as it is.
                if (text != null && text.Length > SolreRaConst.MaxLogContentLength)
                {
                    //待取得的字符串的长度 = 本体长度 - 后缀长度
                    int length = SolreRaConst.MaxLogContentLength - SolreRaConst.TruncatedSuffix.Length;
                    // With a limit of 5000 and an 8-character suffix, a 6000-character string
                    // keeps its first 4992 characters plus the suffix, which is 5000 in total.
                    text = text.Substring(0, length) + SolreRaConst.TruncatedSuffix;
                }
                #endregion
                texts.Add(text);
            }
            return texts.ToArray();
        }
    }
}
