/*
 * Captures crash diagnostics for a WPF process. Initialize stores a dump directory, points Windows
 * Error Reporting at it through the current user's registry, and hooks the AppDomain and
 * Dispatcher unhandled-exception events. A UI-thread exception gets a text report, a full-memory
 * dump the process writes of itself through dbghelp, a message box and a queued shutdown. An
 * exception outside the UI thread gets only the text report and a log line. All state is static,
 * so Initialize must run first, and one shared flag lets only the first crash of either kind be
 * handled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace GARLEZO.Basic.Services.CrashDump
{
    /// <summary>
    /// 崩溃转储服务 - 生成dump文件用于调试
    /// </summary>
    public static class CrashDumpService
    {
        /// <summary>
        /// Bit flags that are combined with | into the dump type passed to MiniDumpWriteDump; only
        /// some of them are used below.
        /// </summary>
        [Flags]
        private enum MiniDumpType : uint
        {
            MiniDumpNormal = 0,
            MiniDumpWithDataSegs = 1,
            MiniDumpWithFullMemory = 2,
            MiniDumpWithHandleData = 4,
            MiniDumpFilterMemory = 8,
            MiniDumpScanMemory = 16,
            MiniDumpWithUnloadedModules = 32,
            MiniDumpWithIndirectlyReferencedMemory = 64,
            MiniDumpFilterModulePaths = 128,
            MiniDumpWithProcessThreadData = 256,
            MiniDumpWithPrivateReadWriteMemory = 512,
            MiniDumpWithoutOptionalData = 1024,
            MiniDumpWithFullMemoryInfo = 2048,
            MiniDumpWithThreadInfo = 4096,
            MiniDumpWithCodeSegs = 8192,
            MiniDumpWithoutAuxiliaryState = 16384,
            MiniDumpWithFullAuxiliaryState = 32768,
        }

        /// <summary>
        /// SetLastError is true so that Marshal.GetLastWin32Error can read the failure code after a
        /// false return.
        /// </summary>
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern bool MiniDumpWriteDump(
            IntPtr hProcess,
            uint processId,
            IntPtr hFile,
            MiniDumpType dumpType,
            IntPtr exceptionParam,
            IntPtr userStreamParam,
            IntPtr callbackParam);

        /// <summary>
        /// Set only at the end of a successful Initialize, so a call that throws earlier can be
        /// retried.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Every file path below is built from this value, so it is null until Initialize runs.
        /// </summary>
        private static string _dumpDirectory = null;
        /// <summary>
        /// Shared by both exception handlers and never cleared, so after the first crash every
        /// later exception of either kind is skipped.
        /// </summary>
        private static bool _isDumpInProgress = false;

        /// <summary>
        /// 初始化崩溃转储服务
        /// </summary>
        /// <param name="dumpDirectory">转储文件保存目录</param>
        public static void Initialize(string dumpDirectory)
        {
            // A repeated call returns here, so the first directory wins and the handlers are
            // attached only once.
            if (_isInitialized)
                return;

            _dumpDirectory = dumpDirectory;

            // 确保目录存在
            if (!Directory.Exists(_dumpDirectory))
            {
                // Must exist before the WER settings point at it and before any handler writes
                // text or dump files into it.
                Directory.CreateDirectory(_dumpDirectory);
            }

            // 配置Windows Error Reporting (WER) 以包含完整内存堆栈
            ConfigureWindowsErrorReporting();

            // 订阅未处理异常事件
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // The Dispatcher hook is attached only if a WPF Application already exists when this
            // runs; the AppDomain hook is always attached.
            if (Application.Current != null)
            {
                Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            }

            _isInitialized = true;
            SafeLog("【Dump服务】崩溃转储服务已初始化", $"保存目录:{_dumpDirectory}");
        }

        /// <summary>
        /// 配置Windows Error Reporting以捕获完整内存堆栈
        /// </summary>
        private static void ConfigureWindowsErrorReporting()
        {
            try
            {
                // The key is named after the running executable, for example MyApp.exe, so each
                // process name gets its own LocalDumps entry.
                var appName = Process.GetCurrentProcess().ProcessName + ".exe";
                var regKeyPath = $"SOFTWARE\\Microsoft\\Windows\\Windows Error Reporting\\LocalDumps\\{appName}";

                // CreateSubKey opens the key if it already exists, so repeated runs overwrite the
                // three values instead of failing.
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regKeyPath))
                {
                    if (key != null)
                    {
                        key.SetValue("DumpFolder", _dumpDirectory, Microsoft.Win32.RegistryValueKind.String);
                        key.SetValue("DumpType", 2, Microsoft.Win32.RegistryValueKind.DWord); // Full dump
                        key.SetValue("DumpCount", 10, Microsoft.Win32.RegistryValueKind.DWord);    // Keep 10 dumps
                        
                        SafeLog("【WER配置】Windows Error Reporting已配置", $"应用:{appName}, 路径:{_dumpDirectory}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry failures are only logged, so Initialize still attaches the exception
                // handlers.
                SafeLog("【WER配置】配置Windows Error Reporting失败", $"错误:{ex.Message}", true);
            }
        }

        /// <summary>
        /// Dispatcher未处理异常 - 发生在主线程
        /// </summary>
        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // If a crash is already being handled, this returns without setting Handled, so WPF's
            // default handling continues.
            if (_isDumpInProgress)
                return;

            // Set before any work, so an exception raised while writing the dump cannot re-enter
            // this handler or the AppDomain one.
            _isDumpInProgress = true;

            // Order matters: the text report and dump are written before the modal dialog blocks
            // the UI thread, and shutdown is queued only after Handled is set.
            try
            {
                // 保存异常详细信息
                SaveExceptionDetails(e.Exception);
                
                // 生成dump文件
                var dumpFile = CreateDumpFile("DispatcherException", e.Exception);

                // dumpFile is null when CreateDumpFile failed, which the log and the dialog both
                // show.
                SafeLog("【崩溃检测】主线程未处理异常，已生成dump",
                    $"异常:{e.Exception.GetType().Name}: {e.Exception.Message}\nDump文件:{dumpFile}",
                    true);

                // 显示崩溃对话框
                ShowCrashDialog(e.Exception, dumpFile);

                // 标记为已处理，防止应用程序立即退出
                e.Handled = true;

                // 尝试优雅关闭应用程序
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    // Runs as a later dispatcher item rather than inline, so it runs after this
                    // handler has returned; exit code -1 marks the crash.
                    Application.Current?.Shutdown(-1);
                }));
            }
            catch (Exception ex)
            {
                // With Handled false, WPF treats the exception as unhandled; the flag is still
                // set, so the AppDomain handler returns at once.
                SafeLog("【崩溃处理】处理异常失败", $"错误:{ex.Message}", true);
                
                // 如果处理失败，让应用程序继续处理
                e.Handled = false;
            }
        }

        /// <summary>
        /// 应用程序域未处理异常 - 可能发生在后台线程
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Also stops this handler when it follows a Dispatcher exception that was passed on
            // unhandled.
            if (_isDumpInProgress)
                return;

            // No dump is written here; only the text report and a log line are produced before the
            // runtime goes on.
            _isDumpInProgress = true;

            try
            {
                // AppDomain异常通常是严重错误
                var exception = e.ExceptionObject as Exception;
                // ExceptionObject need not be an Exception; then no report is saved and the log
                // shows empty type and message.
                if (exception != null)
                {
                    SaveExceptionDetails(exception);
                }

                // IsTerminating is logged so the log shows whether the runtime is about to end the
                // process.
                SafeLog("【崩溃检测】后台线程未处理异常，Windows将生成dump",
                    $"终止:{e.IsTerminating}, 异常:{exception?.GetType().Name}: {exception?.Message}",
                    true);

                // 注意：这里不显示对话框，因为是后台线程异常
                // Windows Error Reporting会自动处理后台线程崩溃的dump生成
            }
            catch (Exception ex)
            {
                // Failures are swallowed so this handler adds no new exception on top of the crash
                // it handles.
                SafeLog("【崩溃处理】处理异常失败", $"错误:{ex.Message}", true);
            }
        }

        /// <summary>
        /// 保存异常详情到文本文件
        /// </summary>
        private static void SaveExceptionDetails(Exception exception)
        {
            // Writes a file such as MyApp_Exception_20240101_120000.txt into the dump directory;
            // only the first level of inner exception is recorded.
            try
            {
                var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var fileName = $"{Process.GetCurrentProcess().ProcessName}_Exception_{timestamp}.txt";
                // Uses second-resolution timestamps, so two reports within the same second
                // overwrite each other.
                var filePath = Path.Combine(_dumpDirectory, fileName);

                var content = $"崩溃时间: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\n";
                content += $"异常类型: {exception.GetType().FullName}\n";
                content += $"异常消息: {exception.Message}\n";
                content += $"\n调用堆栈:\n{exception.StackTrace}\n";

                if (exception.InnerException != null)
                {
                    content += $"\n内部异常: {exception.InnerException.GetType().FullName}: {exception.InnerException.Message}\n";
                }

                // Write errors are logged and swallowed, so the caller always goes on to create
                // the dump.
                File.WriteAllText(filePath, content, Encoding.UTF8);
                SafeLog("【异常信息】异常详情已保存", $"文件:{filePath}");
            }
            catch (Exception ex)
            {
                SafeLog("【异常信息】保存异常详情失败", $"错误:{ex.Message}", true);
            }
        }

        /// <summary>
        /// 使用外部PowerShell创建真正的完整dump
        /// </summary>
        private static string CreateDumpUsingExternalProcess(string exceptionType)
        {
            // Tries an out-of-process dump through PowerShell and falls back to the in-process
            // CreateDumpFile on empty output or any exception; the fallback builds its own path
            // and gets no exception text.
            try
            {
                var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var currentProcess = Process.GetCurrentProcess();
                var dumpFileName = $"{currentProcess.ProcessName}_{exceptionType}_{timestamp}.dmp";
                var dumpFilePath = Path.Combine(_dumpDirectory, dumpFileName);

                // 使用PowerShell的Add-Type加载dbghelp.dll并创建dump
                var output = CreateDumpUsingPowerShell(currentProcess.Id, dumpFilePath);
                // Any text on the child's standard output counts as success, and the path built
                // above is returned.
                if (!string.IsNullOrEmpty(output))
                {
                    SafeLog("【Dump生成】使用PowerShell生成dump成功", $"文件:{dumpFilePath}");
                    return dumpFilePath;
                }
                else
                {
                    SafeLog("【Dump生成】使用PowerShell失败，尝试内部方法");
                    return CreateDumpFile(exceptionType);
                }
            }
            catch (Exception ex)
            {
                SafeLog("【Dump错误】外部进程生成dump失败", $"错误:{ex.Message}", true);
                return CreateDumpFile(exceptionType);
            }
        }

        /// <summary>
        /// 使用PowerShell创建dump文件
        /// </summary>
        private static string CreateDumpUsingPowerShell(int processId, string dumpFilePath)
        {
            try
            {
                // Single quotes are doubled because the path goes inside a PowerShell
                // single-quoted literal: C:\a'b becomes 'C:\a''b'.
                var quotedDumpFilePath = (dumpFilePath ?? string.Empty).Replace("'", "''");
                var powerShellScript = $@"
                    Add-Type @'
                    using System;
                    using System.Runtime.InteropServices;
                    using System.Diagnostics;

                    public class MiniDump {{
                        [DllImport(""dbghelp.dll"", SetLastError = true)]
                        public static extern bool MiniDumpWriteDump(
                            IntPtr hProcess,
                            uint processId,
                            IntPtr hFile,
                            uint dumpType,
                            IntPtr exceptionParam,
                            IntPtr userStreamParam,
                            IntPtr callbackParam);

                        [DllImport(""kernel32.dll"")]
                        public static extern IntPtr OpenProcess(uint processAccess, bool bInheritHandle, int processId);

                        [DllImport(""kernel32.dll"", SetLastError = true)]
                        public static extern IntPtr CreateFile(
                            string lpFileName,
                            uint dwDesiredAccess,
                            uint dwShareMode,
                            IntPtr lpSecurityAttributes,
                            uint dwCreationDisposition,
                            uint dwFlagsAndAttributes,
                            IntPtr hTemplateFile);

                        [DllImport(""kernel32.dll"")]
                        public static extern bool CloseHandle(IntPtr hObject);

                        public static bool CreateDump(int processId, string fileName) {{
                            IntPtr processHandle = OpenProcess(0x1F0FFF, false, processId);
                            IntPtr fileHandle = CreateFile(fileName, 0x40000000, 0, IntPtr.Zero, 2, 0x80, IntPtr.Zero);

                            bool result = MiniDumpWriteDump(
                                processHandle,
                                (uint)processId,
                                fileHandle,
                                2, // MiniDumpWithFullMemory
                                IntPtr.Zero,
                                IntPtr.Zero,
                                IntPtr.Zero);

                            CloseHandle(fileHandle);
                            CloseHandle(processHandle);
                            return result;
                        }}
                    }}
                    '@

                    [MiniDump]::CreateDump({processId}, '{quotedDumpFilePath}')
                ";

                // Embedded double quotes are escaped with backslashes so the whole script survives
                // as one -Command argument; output is redirected so it can be read back.
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{powerShellScript.Replace("\"", "\\\"")}\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(psi))
                {
                    // The return value of WaitForExit is ignored, so after ten seconds the output
                    // is read whether or not the child has finished.
                    process.WaitForExit(10000); // 10秒超时
                    return process.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                SafeLog("【PowerShell】调用失败", $"错误:{ex.Message}", true);
                // Null signals failure to CreateDumpUsingExternalProcess, which then falls back to
                // the in-process dump.
                return null;
            }
        }

        /// <summary>
        /// 创建dump文件 - 使用MiniDumpWriteDump API
        /// </summary>
        private static string CreateDumpFile(string exceptionType, Exception originalException = null)
        {
            // 生成dump文件路径
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // The dump name combines process name, caller tag and a second-resolution timestamp,
            // such as MyApp_DispatcherException_20240101_120000.dmp; a second dump with the same
            // tag in the same second replaces it.
            var processName = Process.GetCurrentProcess().ProcessName;
            var fileName = $"{processName}_{exceptionType}_{timestamp}.dmp";
            var filePath = Path.Combine(_dumpDirectory, fileName);

            try
            {
                // 先保存异常详情到文本文件
                if (originalException != null)
                {
                    // Derives the companion text name from the dump name, so MyApp_X_ts.dmp gives
                    // MyApp_X_ts_exception.txt next to it.
                    var exceptionTextFile = filePath.Replace(".dmp", "_exception.txt");
                    try
                    {
                        // Unlike SaveExceptionDetails, this records the full ToString of the inner
                        // exception, or a placeholder when there is none.
                        var exceptionDetails = $"崩溃时间: {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\n" +
                                              $"异常类型: {originalException.GetType().FullName}\n" +
                                              $"异常消息: {originalException.Message}\n" +
                                              $"原始调用堆栈:\n{originalException.StackTrace}\n" +
                                              $"\n内部异常: {originalException.InnerException?.ToString() ?? "无"}";
                        File.WriteAllText(exceptionTextFile, exceptionDetails, Encoding.UTF8);
                        SafeLog("【异常信息】异常详情已保存", $"文件:{exceptionTextFile}");
                    }
                    catch (Exception ex)
                    {
                        // A failed text write does not stop the dump from being attempted.
                        SafeLog("【异常信息】保存异常详情失败", $"错误:{ex.Message}", true);
                    }
                }

                // 使用MiniDumpWriteDump API创建dump文件
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    // The combined flags add up to 1+2+4+32+256+512+2048+4096+8192 = 15143. The
                    // file is created before the call, so it exists even when the write fails.
                    var process = Process.GetCurrentProcess();
                    
                    // 使用完整内存转储类型
                    var dumpType = MiniDumpType.MiniDumpWithDataSegs |
                                  MiniDumpType.MiniDumpWithFullMemory |
                                  MiniDumpType.MiniDumpWithHandleData |
                                  MiniDumpType.MiniDumpWithUnloadedModules |
                                  MiniDumpType.MiniDumpWithProcessThreadData |
                                  MiniDumpType.MiniDumpWithPrivateReadWriteMemory |
                                  MiniDumpType.MiniDumpWithFullMemoryInfo |
                                  MiniDumpType.MiniDumpWithThreadInfo |
                                  MiniDumpType.MiniDumpWithCodeSegs;

                    // 调用MiniDumpWriteDump
                    var result = MiniDumpWriteDump(
                        process.Handle,
                        (uint)process.Id,
                        fileStream.SafeFileHandle.DangerousGetHandle(),
                        dumpType,
                        IntPtr.Zero,  // ExceptionParam
                        IntPtr.Zero,  // UserStreamParam
                        IntPtr.Zero); // CallbackParam

                    // A false result is only logged; the method still reads the file size, logs
                    // success and returns the path.
                    if (!result)
                    {
                        var lastError = Marshal.GetLastWin32Error();
                        SafeLog("【Dump错误】调用MiniDumpWriteDump失败",
                            $"错误代码:{lastError}", true);
                    }
                }

                // 获取文件大小
                var fileInfo = new FileInfo(filePath);
                // Converts bytes to megabytes for the log: 52428800 bytes gives 50.0MB.
                var fileSizeMB = fileInfo.Length / 1024.0 / 1024.0;

                // Goes four levels above the dump directory: D:\Root\P\Q\R\Dumps resolves to
                // D:\Root\Symbols.
                var symbolDirectory = Path.GetFullPath(Path.Combine(_dumpDirectory, "..", "..", "..", "..", "Symbols"));
                var message = $"文件路径:{filePath}\n" +
                             $"文件大小:{fileSizeMB:F1}MB\n" +
                             $"进程名:{processName}\n" +
                             $"进程ID:{Process.GetCurrentProcess().Id}\n" +
                             $"符号文件目录:{symbolDirectory}\n" +
                             $"调试提示:在Visual Studio中打开dump文件，设置符号路径到上述目录以查看完整调用堆栈和变量";
                
                SafeLog("【Dump生成】Dump文件创建成功", message);
                return filePath;
            }
            catch (Exception ex)
            {
                SafeLog("【Dump错误】创建dump文件异常",
                    $"目标路径:{filePath}, 异常:{ex.Message}", true);
                // Null tells callers no dump exists; the dialog then shows a failure text instead
                // of a path.
                return null;
            }
        }

        /// <summary>
        /// 显示崩溃对话框
        /// </summary>
        private static void ShowCrashDialog(Exception exception, string dumpFile)
        {
            // The message box is modal, so the Dispatcher handler waits here until the user closes
            // it.
            try
            {
                // Null exception parts fall back to placeholder text so the dialog can still be
                // built.
                MessageBox.Show(
                    $"程序发生未处理异常，即将退出。\n\n" +
                    $"异常类型: {exception?.GetType().Name ?? "Unknown"}\n" +
                    $"异常消息: {exception?.Message ?? "Unknown"}\n\n" +
                    $"已生成崩溃转储文件用于调试:\n{dumpFile ?? "生成失败"}\n\n" +
                    $"请将此信息和dump文件发送给技术支持。",
                    "程序崩溃",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                // 尝试打开dump文件所在目录
                if (!string.IsNullOrEmpty(dumpFile) && File.Exists(dumpFile))
                {
                    try
                    {
                        // /select opens Explorer with the dump file highlighted; a failure to
                        // launch it is ignored.
                        Process.Start("explorer.exe", $"/select,\"{dumpFile}\"");
                    }
                    catch
                    {
                        // 忽略启动浏览器失败
                    }
                }
            }
            catch
            {
                // 忽略对话框显示失败
            }
        }

        /// <summary>
        /// 手动触发dump生成（用于测试或其他场景）
        /// </summary>
        public static string CreateManualDump(string reason = "Manual")
        {
            // Throws instead of writing into a null directory.
            if (!_isInitialized)
                throw new InvalidOperationException("CrashDumpService未初始化");

            // Passes no exception, so no companion text file is written; returns null if the dump
            // fails.
            return CreateDumpFile(reason);
        }

        /// <summary>
        /// 清理过期dump文件
        /// </summary>
        /// <param name="daysToKeep">保留天数</param>
        public static void CleanupOldDumps(int daysToKeep = 7)
        {
            // Returns quietly when not initialized or when the directory has been removed since
            // Initialize.
            if (!_isInitialized || !Directory.Exists(_dumpDirectory))
                return;

            try
            {
                // Files created before now minus daysToKeep are deleted: with 7 at noon on the
                // 10th, anything created before noon on the 3rd goes; a negative value puts the
                // cutoff in the future and removes every dump.
                var cutoffDate = DateTime.Now.AddDays(-daysToKeep);
                // Only .dmp files match, so the text exception reports are never removed here.
                var dumpFiles = Directory.GetFiles(_dumpDirectory, "*.dmp");
                var deletedCount = 0;
                long totalSizeBytes = 0;

                foreach (var file in dumpFiles)
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.CreationTime < cutoffDate)
                    {
                        try
                        {
                            totalSizeBytes += fileInfo.Length;
                            File.Delete(file);
                            deletedCount++;
                        }
                        catch (Exception ex)
                        {
                            // A file that cannot be deleted is logged and skipped, and the loop
                            // goes on with the rest.
                            SafeLog("【Dump清理】删除过期dump文件失败", $"文件:{file}, 错误:{ex.Message}", true);
                        }
                    }
                }

                // Nothing is logged when no file was old enough.
                if (deletedCount > 0)
                {
                    var totalSizeMB = totalSizeBytes / 1024.0 / 1024.0;
                    SafeLog("【Dump清理】清理过期dump文件完成",
                        $"删除数量:{deletedCount}, 释放空间:{totalSizeMB:F1}MB, 保留天数:{daysToKeep}");
                }
            }
            catch (Exception ex)
            {
                SafeLog("【Dump清理】清理过期dump文件异常", $"错误:{ex.Message}", true);
            }
        }
        
        /// <summary>
        /// 安全的日志记录方法 - 防止日志系统自身异常导致崩溃
        /// </summary>
        private static void SafeLog(string message, string details = "", bool isError = false)
        {
            // Uses no fields, so it also works before Initialize and when the dump directory is
            // unusable.
            try
            {
                // Lines look like [2024-01-01 12:00:00.000] [ERROR] message - details; the dash
                // part is added only when details are given.
                var level = isError ? "ERROR" : "INFO";
                var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                var logMessage = $"[{timestamp}] [{level}] {message}";
                
                if (!string.IsNullOrEmpty(details))
                {
                    logMessage += $" - {details}";
                }
                
                // 只使用Console输出，避免复杂的文件日志系统
                try
                {
                    // Each output is tried separately, so a console failure does not stop the file
                    // write.
                    Console.WriteLine(logMessage);
                }
                catch
                {
                    // Console也失败就忽略
                }
                
                // 尝试直接写入日志文件（绕过可能有问题的LogHelper）
                try
                {
                    // Logs go to a fixed folder under the user's temp path, not the dump
                    // directory, so logging works even if that directory cannot be written.
                    var logDir = Path.Combine(Path.GetTempPath(), "GARLEZO.Client", "CrashDumpLogs");
                    if (!Directory.Exists(logDir))
                    {
                        Directory.CreateDirectory(logDir);
                    }
                    
                    // One file per day: the date in the name starts a new file each day, and lines
                    // are appended to it.
                    var logFile = Path.Combine(logDir, $"crashdump_{DateTime.Now:yyyyMMdd}.log");
                    File.AppendAllText(logFile, logMessage + Environment.NewLine);
                }
                catch
                {
                    // 文件写入也失败就忽略
                }
            }
            catch
            {
                // 最外层保护：任何日志失败都忽略
            }
        }
    }
}
