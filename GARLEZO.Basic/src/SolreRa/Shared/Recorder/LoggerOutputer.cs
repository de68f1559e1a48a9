using SolreRa.Shared.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// Writes log entries to "{LogName}.{yyyyMMdd}.klog" in the config's LogPath. Texts are
    /// written as the numbers the config maps them to, and new mappings go to its dictionary file
    /// before the entries that use them. Each entry: version byte, flag word (bits 31-28 say which
    /// of member name, tag, line number and file path follow; the low bits count the bodies),
    /// milliseconds since SolreRaConst.MinDateBegin, category, the flagged details, then each
    /// body: a raw byte, the text (inline when raw, else its number) and the arguments inline.
    /// </summary>
    public class LoggerOutputer
    {
        private static readonly object defaultLock = new object();
        private static LoggerOutputer defaultOutputer;

        /// <summary>
        /// Entries of stacking recorders, written together shortly after the first of them.
        /// </summary>
        private readonly List<LogRecordModel> stacked = new List<LogRecordModel>();
        private Timer flushTimer;
        private readonly object writeLock = new object();
        private bool flushOnCrash;
        private readonly byte[] cache = new byte[8];

        public LogConfigModel CurrentLogConfig { get; set; }

        /// <summary>
        /// The process's outputer, on LogConfigModel.Default.
        /// </summary>
        public static LoggerOutputer GetDefault()
        {
            lock (defaultLock)
            {
                if (defaultOutputer == null)
                {
                    defaultOutputer = new LoggerOutputer() { CurrentLogConfig = LogConfigModel.Default };
                }
                return defaultOutputer;
            }
        }

        /// <summary>
        /// Writes the entry now, after any stacked ones.
        /// </summary>
        public void LogImpl(LogRecordModel log)
        {
            lock (writeLock)
            {
                WriteStacked();
                Write(new List<LogRecordModel> { log });
            }
        }

        /// <summary>
        /// Stacks the entry; the stack is written half a second after its first entry.
        /// </summary>
        public void LogStackImpl(LogRecordModel log)
        {
            lock (stacked)
            {
                stacked.Add(log);
                if (flushTimer == null)
                {
                    flushTimer = new Timer(p => Flush(), null, 500, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Writes the stacked entries when the process is about to end on an unhandled exception.
        /// </summary>
        internal void FlushWhenNearCrash()
        {
            lock (stacked)
            {
                if (flushOnCrash)
                {
                    return;
                }
                flushOnCrash = true;
            }
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Flush();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Flush();
        }

        private void Flush()
        {
            lock (writeLock)
            {
                WriteStacked();
            }
        }

        private void WriteStacked()
        {
            List<LogRecordModel> list;
            lock (stacked)
            {
                list = new List<LogRecordModel>(stacked);
                stacked.Clear();
                flushTimer?.Dispose();
                flushTimer = null;
            }
            if (list.Count > 0)
            {
                Write(list);
            }
        }

        private void Write(List<LogRecordModel> logs)
        {
            var config = CurrentLogConfig;
            try
            {
                config.Refresh();
                using (var ms = new MemoryStream())
                {
                    foreach (var log in logs)
                    {
                        WriteRecord(ms, log, config);
                    }
                    config.UpdateDictionary();
                    if (!string.IsNullOrEmpty(config.LogPath))
                    {
                        Directory.CreateDirectory(config.LogPath);
                    }
                    var file = Path.Combine(config.LogPath, config.LogName + SolreRaConst.LogFileNameExtMid + DateTime.Now.ToString("yyyyMMdd") + "." + SolreRaConst.LogFileExt);
                    using (var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        ms.WriteTo(stream);
                    }
                }
            }
            catch (Exception)
            {
                // Logging must never break its caller.
            }
        }

        private void WriteRecord(Stream stream, LogRecordModel log, LogConfigModel config)
        {
            uint flags = (uint)log.BodyList.Count;
            flags.BitSet(SolreRaConst.BitOffset_MemberName, log.HasMemberName);
            flags.BitSet(SolreRaConst.BitOffset_Tag, log.HasTag);
            flags.BitSet(SolreRaConst.BitOffset_LineNumber, log.HasLineNumber);
            flags.BitSet(SolreRaConst.BitOffset_Fullpath, log.HasFullpath);
            stream.WriteByte(SolreRaConst.CurrentVersion);
            stream.WriteUIntEx(flags, cache);
            stream.WriteUIntEx((ulong)Math.Max(0, (log.Time - SolreRaConst.MinDateBegin).TotalMilliseconds), cache);
            stream.WriteUIntEx(config.GetValue2(log.Category ?? ""), cache);
            if (log.HasMemberName)
            {
                stream.WriteUIntEx(config.GetValue1(log.MemberName), cache);
            }
            if (log.HasTag)
            {
                stream.WriteUIntEx(config.GetValue1(log.Tag), cache);
            }
            if (log.HasLineNumber)
            {
                stream.WriteUIntEx((ulong)log.LineNumber, cache);
            }
            if (log.HasFullpath)
            {
                stream.WriteUIntEx(config.GetValue1(log.FullPath), cache);
            }
            foreach (var body in log.BodyList)
            {
                stream.WriteByte((byte)(body.Raw ? 1 : 0));
                if (body.Raw)
                {
                    stream.WriteTextEx(body.Content ?? "");
                }
                else
                {
                    stream.WriteUIntEx(config.GetValue1(body.Content ?? ""), cache);
                }
                var args = body.Args ?? new string[0];
                stream.WriteUIntEx((ulong)args.Length, cache);
                foreach (var arg in args)
                {
                    stream.WriteTextEx(arg ?? "");
                }
            }
        }
    }
}
