/*
 * Adds logging shortcuts to IRecorder, each wrapping its text or bodies into one LogRecordModel
 * and passing it to recorder.Log. The methods in IRecorderHasCallerEx take compiler-filled caller
 * attributes so each record carries the calling member, line and file, and they forward those
 * values when one method delegates to another so the original caller stays recorded. The methods
 * in IRecorderNoCallerEx build the same records without any caller information. Bodies come in
 * three shapes: a plain message, a raw text body flagged true, or a format string with arguments.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SolreRa.Shared.Recorder;

namespace System
{
    public static class IRecorderHasCallerEx
    {
        /// <summary>
        /// The caller parameters are filled by the compiler at each call site; passing them
        /// explicitly, as LogFast does, overrides that.
        /// </summary>
        public static void Log(this IRecorder recorder, string msg, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            recorder.Log(new LogRecordModel()
            {
                FullPath = path,
                LineNumber = lineNo,
                MemberName = memName,
                BodyList = new List<LogBodyModel>()
                {
                    new LogBodyModel(msg)
                }
            });
        }
        /// <summary>
        /// Same record as Log, but the single body is built with the true flag, the form the other
        /// methods use for raw text.
        /// </summary>
        public static void LogRaw(this IRecorder recorder, string msg, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            recorder.Log(new LogRecordModel()
            {
                FullPath = path,
                LineNumber = lineNo,
                MemberName = memName,
                BodyList = new List<LogBodyModel>()
                {
                    new LogBodyModel(true,msg)
                }
            });
        }


        /// <summary>
        /// A null LoggerArgs is tolerated: the body then gets a null argument array instead of
        /// throwing here.
        /// </summary>
        public static void LogFormat(this IRecorder recorder, string msgFormat, LoggerArgs args, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            recorder.Log(new LogRecordModel()
            {
                FullPath = path,
                LineNumber = lineNo,
                MemberName = memName,
                BodyList = new List<LogBodyModel>()
                {
                    new LogBodyModel(msgFormat,args?.Args)
                }
            });
        }

        /// <summary>
        /// The given list becomes the record's body list as passed, so its order is the order of
        /// the bodies.
        /// </summary>
        public static void LogModelList(this IRecorder recorder, List<LogBodyModel> logs, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            recorder.Log(new LogRecordModel()
            {
                FullPath = path,
                LineNumber = lineNo,
                MemberName = memName,
                BodyList = logs
            });
        }
        public static void LogModels(this IRecorder recorder, LogBodyModel log1, LogBodyModel log2, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            recorder.Log(new LogRecordModel()
            {
                FullPath = path,
                LineNumber = lineNo,
                MemberName = memName,
                BodyList = new List<LogBodyModel>()
                {
                    log1,
                    log2
                }
            });
        }
        public static void LogModels(this IRecorder recorder, LogBodyModel log1, LogBodyModel log2, LogBodyModel log3, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            recorder.Log(new LogRecordModel()
            {
                FullPath = path,
                LineNumber = lineNo,
                MemberName = memName,
                BodyList = new List<LogBodyModel>()
                {
                    log1,
                    log2,
                    log3
                }
            });
        }
        public static void LogModels(this IRecorder recorder, LogBodyModel log1, LogBodyModel log2, LogBodyModel log3, LogBodyModel log4, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            recorder.Log(new LogRecordModel()
            {
                FullPath = path,
                LineNumber = lineNo,
                MemberName = memName,
                BodyList = new List<LogBodyModel>()
                {
                    log1,
                    log2,
                    log3,
                    log4
                }
            });
        }

        /// <summary>
        /// The message followed by one raw body of the arguments, as LogFast.
        /// </summary>
        public static void Log(this IRecorder recorder, string msg, LoggerArgs args, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            // Forwarding memName, lineNo and path keeps the original caller in the record instead
            // of this method.
            LogFast(recorder, msg, args, memName, lineNo, path);
        }

        /// <summary>
        /// The message followed by the given bodies.
        /// </summary>
        public static void Log(this IRecorder recorder, string msg, params LogBodyModel[] bodies)
        {
            var list = new List<LogBodyModel>() { new LogBodyModel(msg) };
            list.AddRange(bodies);
            recorder.Log(new LogRecordModel() { BodyList = list });
        }

        public static void LogFast(this IRecorder recorder, string msg, LoggerArgs raws, [CallerMemberName] string? memName = null, [CallerLineNumber] int lineNo = -1, [CallerFilePath] string? path = null)
        {
            // Null or empty arguments leave only the message, so the record has one body rather
            // than an empty raw one.
            if (raws == null || raws.Args == null || raws.Args.Length == 0)
            {
                // Calls the one-message Log with explicit caller values, so the record shows
                // LogFast's caller, not LogFast.
                Log(recorder, msg, memName, lineNo, path);
            }
            else
            {
                recorder.Log(new LogRecordModel()
                {
                    MemberName = memName,
                    LineNumber = lineNo,
                    FullPath = path,
                    BodyList = new List<LogBodyModel>
                {
                    new LogBodyModel(msg),
                    new LogBodyModel(true,string.Join(";",raws.Args))
                }
                });
            }
        }

    }
    /// <summary>
    /// Counterparts of the caller-aware methods whose records carry bodies only, with no member,
    /// line or file.
    /// </summary>
    public static class IRecorderNoCallerEx
    {
        public static void LogV(this IRecorder recorder, string msg)
        {
            recorder.Log(new LogRecordModel()
            {
                BodyList = new List<LogBodyModel>() { new LogBodyModel(msg) }
            });
        }


        public static void LogFormatV(this IRecorder recorder, string msgFormat, params object[] args)
        {
            recorder.Log(new LogRecordModel()
            {
                BodyList = new List<LogBodyModel>()
                {
                    new LogBodyModel(msgFormat,args)
                }
            });
        }

        public static void LogsV(this IRecorder recorder, string msg, params object[] msgs)
        {
            recorder.Log(new LogRecordModel()
            {
                BodyList = new List<LogBodyModel>()
                {
                    new LogBodyModel(msg),
                    new LogBodyModel(null as string,msgs)
                }
            });
        }
        public static void LogModelListV(this IRecorder recorder, params LogBodyModel[] logs)
        {
            // The params array is copied into a new list and handed to the list overload.
            LogModelListV(recorder, new List<LogBodyModel>(logs));
        }

        public static void LogModelListV(this IRecorder recorder, List<LogBodyModel> logs)
        {
            recorder.Log(new LogRecordModel()
            {
                BodyList = logs
            });
        }

        /// <summary>
        /// Unlike LogFast there is no empty check: calling with no raws still adds a raw body
        /// holding an empty string.
        /// </summary>
        public static void LogFastV(this IRecorder recorder, string msg, params object[] raws)
        {
            {
                recorder.Log(new LogRecordModel()
                {
                    BodyList = new List<LogBodyModel>
                    {
                        new LogBodyModel(msg),
                        new LogBodyModel(true,string.Join(";",raws))
                    }
                });
            }
        }
    }
}
