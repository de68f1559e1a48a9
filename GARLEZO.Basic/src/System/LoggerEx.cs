/*
 * Routes log messages through log4net, which is configured once from the application's
 * configuration file. Burying and BuryingSartup write to the named logger "HANDLE", and Crash
 * writes to "CRASH". LogInfo, LogWarning and LogError write to a logger named after the runtime
 * type of the object they are called on. Every method except Crash and BuryingSartup tags its
 * message with the caller's file, line and member through FillMsg. Crash and BuryingSartup share
 * the cached entry-assembly version.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using GARLEZO.Basic.Services.Extends;
using log4net;
using log4net.Config;

namespace System
{
    /// <summary>
    /// 日志记录方法类-后期日志解决
    /// </summary>
    public static  class LoggerEx
    {
        /// <summary>
        /// These are log4net logger names, so the config file's appender setup for "HANDLE" and
        /// "CRASH" decides where these messages end up.
        /// </summary>
        private const string BuryingFileHandle = "HANDLE";
        private const string CrashLogger = "CRASH";

        /// <summary>
        /// The static constructor runs before any member of this class is first used, so every
        /// method sees a configured log4net. ConfigureAndWatch also reapplies the config file when
        /// it changes on disk.
        /// </summary>
        static LoggerEx()
        {
            XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
        }

        private static string _currentExeVersion;
        private static string CurrentLogVersion
        {
            get
            {
                if (_currentExeVersion==null)
                {
                    _currentExeVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                }
                return _currentExeVersion;
            }
        }

        /// <summary>
        /// 埋点数据写入
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="msg"></param>
        /// <param name="fileName"></param>
        /// <param name="member"></param>
        /// <param name="lineNo"></param>
        public static void Burying(this Object obj, string msg = null,[CallerFilePath]string fileName=null, [CallerMemberName] string member = null, [CallerLineNumber] int lineNo = 0)
        {
            // The compiler fills fileName, member and lineNo at each call site, so callers pass
            // only msg; a null msg still logs the location prefix.
            LogManager.GetLogger(BuryingFileHandle).Info(FillMsg(msg, fileName, member, lineNo));
        }

        /// <summary>
        /// 崩溃记录数据写入
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="msg"></param>
        public static void Crash(this Object obj, string msg)
        {
            // Puts the version on its own first line, ahead of the crash text.
            LogManager.GetLogger(CrashLogger).Info("AppVersion:" + CurrentLogVersion + "\n" + msg);
        }

        /// <summary>
        /// 启动Log
        /// </summary>
        /// <param name="obj"></param>
        public static void BuryingSartup(this Object obj)
        {
            // String.Format fills {0} to {5} from args in the order they are added below.
            var msgTemplate =
                "程序启动成功\r\nAppVersion:{0}\r\nOSVersion:\t{1}\r\n语言:\t{2}\r\n.NetEF:\t{3}\r\nRModel:{4}SModel:{5}\r\n启动参数";
            var args = new System.Collections.Generic.List<string>();
            args.Add(CurrentLogVersion);
            args.Add(Environment.OSVersion.VersionString);//Windows10
            args.Add(System.Globalization.CultureInfo.CurrentCulture.Name);//zh-CN
            args.Add(AppDomain.CurrentDomain.SetupInformation.TargetFrameworkName);//.NETFramework,Version=v4.5.2
            var app = Application.Current;
            // Needs the WPF Application.Current to exist when startup is logged.
            args.Add(app.GetIApp().IsRealPwdModel.ToString());
            args.Add(app.GetIApp().IsSandBox.ToString());
            args.Add(Environment.CommandLine);

            LogManager.GetLogger(BuryingFileHandle).Info(string.Format(msgTemplate, args.ToArray()));
        }

        /// <summary>
        /// 相当于Normal Level
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="msg"></param>
        /// <param name="fileName"></param>
        /// <param name="member"></param>
        /// <param name="lineNo"></param>
        public static void LogInfo(this Object obj, string msg, 
            [CallerFilePath]string fileName=null ,[CallerMemberName] string member=null,[CallerLineNumber] int lineNo=0)
        {
            // obj must not be null, because GetType is called on it. The logger is chosen by the
            // derived runtime type, not the declared type.
            LogManager.GetLogger(obj.GetType()).Info(FillMsg(msg, fileName, member, lineNo));
        }

        /// <summary>
        /// Warning Level
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="msg"></param>
        /// <param name="fileName"></param>
        /// <param name="member"></param>
        /// <param name="lineNo"></param>
        public static void LogWarning(this Object obj, string msg,
            [CallerFilePath] string fileName = null, [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNo = 0)
        {
            LogManager.GetLogger(obj.GetType()).Warn(FillMsg(msg, fileName, member, lineNo));
        }


        /// <summary>
        /// Error Level
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="msg"></param>
        /// <param name="fileName"></param>
        /// <param name="member"></param>
        /// <param name="lineNo"></param>
        public static void LogError(this Object obj, string msg, 
            [CallerFilePath] string fileName = null, [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNo = 0)
        {
            LogManager.GetLogger(obj.GetType()).Error(FillMsg(msg, fileName, member, lineNo));
        }

        /// <summary>
        /// Builds "file[line]:member  msg" with two spaces before msg. For example, "C:\src\A.cs",
        /// 42, "Load" and "ok" give "C:\src\A.cs[42]:Load  ok".
        /// </summary>
        private static string FillMsg(string msg, string fileName, string methodName, int lineNo)
        {
            return $"{fileName}[{lineNo}]:{methodName}  {msg}";
        }
       
        
    }
}
