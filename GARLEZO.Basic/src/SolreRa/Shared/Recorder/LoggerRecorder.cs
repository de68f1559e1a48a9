/*
 * Keeps one recorder per category in a process-wide registry and stamps each record with its
 * category and time before handing it to an outputer. The first request for a category decides its
 * kind and settings. Debug and test variants share the same registry, so whichever was created
 * first is returned to every later caller.
 */
using SolreRa.Shared.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SolreRa.Shared.Recorder
{
    public class LoggerRecorder : IRecorder
    {
        public bool IsStack { get; set; } = false;
        public string Category { get; protected set; }
        private LoggerOutputer Outputer;

        public LoggerRecorder(bool isStack,string cate)
        {
            IsStack = isStack;
            Category = cate;
        }
        static ConcurrentDictionary<string, IRecorder> keyValuePairs = new ConcurrentDictionary<string, IRecorder>();
        public static IRecorder GetRecorder(bool isStack = true, [CallerMemberName] string cate = null, string fname = null, bool syncWhenNearCrash = true)
        {
            // GetOrAdd may run the factory more than once under contention but stores one result;
            // a null category throws, because ConcurrentDictionary rejects null keys.
            return keyValuePairs.GetOrAdd(cate, (c) => NewRecorder(isStack, cate, fname, syncWhenNearCrash));
        }

        /// <summary>
        /// 不会被发送的
        /// </summary>
        internal static IRecorder GetDebudRecorder(bool isStack = true, [CallerMemberName] string cate = null)
        {
            return keyValuePairs.GetOrAdd(cate, (c) => new NotoutputRecorder());
        }
        /// <summary>
        /// 只会被LogTest模式发送
        /// </summary>
        internal static IRecorder GetTestRecorder(bool isStack = true, [CallerMemberName] string cate = null)
        {
            if (SolreRaConst.LogTest)
            {
                return keyValuePairs.GetOrAdd(cate, (c) => NewRecorder(isStack, cate, null, true));
            }
            else
            {
                return keyValuePairs.GetOrAdd(cate, (c) => new NotoutputRecorder());
            }
        }
        static IRecorder NewRecorder(bool stack, string cate, string fname, bool syncWhenNearCrash)
        {
            // Without a file name the recorder shares the default outputer; with one it gets its
            // own outputer configured for that file.
            LoggerRecorder recorder = fname == null ?
                new LoggerRecorder(stack, cate) { Outputer = LoggerOutputer.GetDefault() }
                : new LoggerRecorder(stack, cate) { Outputer = new LoggerOutputer() { CurrentLogConfig = new LogConfigModel(fname, null) } };
            // Stacked entries of this recorder are written before the process ends on a crash.
            if (syncWhenNearCrash)
            {
                recorder.Outputer.FlushWhenNearCrash();
            }
            return recorder;
        }

        /// <summary>
        /// One shared empty list is given to every record that arrives without a body.
        /// </summary>
        static List<LogBodyModel> _noBodyList = new List<LogBodyModel>();
        public void Log(LogRecordModel log)
        {
            // Category and Time are always overwritten here, whatever the caller set.
            log.Category = this.Category;
            log.Time = DateTime.Now;
            // A null body is replaced with the shared list; otherwise null parts are removed in
            // place, which changes the caller's list.
            if (log.BodyList == null)
            {
                log.BodyList = _noBodyList;
            }
            else
                log.BodyList.RemoveAll(m => m == null);
            // IsStack is read on each call, so changing it later redirects the records that
            // follow.
            if (IsStack)
            {
                Outputer.LogStackImpl(log);
            }
            else
            {
                Outputer.LogImpl(log);
            }
        }
    }

    /// <summary>
    /// Discards every record; it is handed out for debug categories, and for test categories when
    /// LogTest is off.
    /// </summary>
    internal class NotoutputRecorder : IRecorder
    {
        public void Log(LogRecordModel logm)
        {
        }
    }
}
