/*
 * Shared constants and settings for the log files: file extensions, the format version, content
 * length limits and default names. The static constructor fills two mirrored dictionaries that map
 * fixed strings to numbers and back.
 */
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;

namespace SolreRa.Shared.Models
{
    public class SolreRaConst
    {
        public const string LogFileExt = "klog";
        public const string LogFileNameExtMid = ".";
        public const string LogOtherProcessFileNamePlus = "-K";
        public const string LogDictionaryExt = "kdic";
        public const string LogPacketExt = "klogpkg";
        public const byte CurrentVersion = 1;

        /// <summary>
        /// Upper bound in characters for one logged argument; LoggerArgs.ChangeParams cuts longer
        /// text to exactly this length, suffix included.
        /// </summary>
        public const int MaxLogContentLength = 5000;

        /// <summary>
        /// Appended to text cut down by LoggerArgs.ChangeParams; its length is subtracted from the
        /// limit.
        /// </summary>
        public const string TruncatedSuffix = "...(已截断)";

        public static DateTime MinDateBegin { get; private set; } = new DateTime(2000, 1, 1);
        public static string LogFileName { get; set; } = "Logs";
        public static string LogPath { get; set; } = "";

        public const int LastKeyDefault = 128;

        /// <summary>
        /// Bit indices descending from 31, each named after a LogModel property.
        /// </summary>
        internal const int BitOffset_MemberName = 31;
        internal const int BitOffset_Tag = 30;
        internal const int BitOffset_LineNumber = 29;
        internal const int BitOffset_Fullpath = 28;

        public static Dictionary<string, uint> PrivateDicText2Num { get; private set; } = new Dictionary<string, uint>();
        public static Dictionary<uint, string> PrivateDicNum2Text { get; private set; } = new Dictionary<uint, string>();
        /// <summary>
        /// The number strings "0" to "100" map to their value plus one, so "0" is 1 and "100" is
        /// 101. Zero is never assigned as a key.
        /// </summary>
        static SolreRaConst()
        {
            for (uint i = 0; i <= 100; i++)
            {
                PrivateDicText2Num[i.ToString()] = i + 1;
                PrivateDicNum2Text[i + 1] = i.ToString();
            }
            string[] normalStr = new[] { "True", "true", "False", "false", "null", "", "-", "Debug", "Info", "Error", "Crash", "Trace", "Verbose", ".ctor", ".cctor", "Finalize", "[noname]", "Events", ":", "[]"
            };
            // The common strings continue the numbering from 101 in array order, so "True" is 101
            // and "true" is 102.
            for (uint i = 0; i < normalStr.Length; i++)
            {
                PrivateDicText2Num[normalStr[i]] = i + 1 + 100;
                PrivateDicNum2Text[i + 1 + 100] = normalStr[i];
            }
        }

        public static bool LogTest { get; set; }
    }
}
