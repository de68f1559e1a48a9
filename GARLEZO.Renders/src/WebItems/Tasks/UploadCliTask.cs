/*
 * Runs one upload by starting an external command-line uploader from the application directory and
 * turning its output into transfer events. Start takes the UploadTask from TransferItemBase and
 * runs ExecuteUpload on a worker thread. That method builds the arguments from the task and this
 * item's resume position, starts the process, and passes each JSON line on standard output to
 * HandleOutput. HandleOutput updates speed, offset and block index and raises ProcessChanged.
 * After the output ends and the process exits, it raises TransferCancel, TransferCompleted or
 * TransferErrored. Stop and Pause set flags, cancel the token and kill the process, and those
 * flags take precedence over the exit code.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class UploadCliTask : ITransferItem, ICanServerItem
    {
        /// <summary>
        /// One line of the uploader's JSON output. Type decides which other fields carry data:
        /// "progress" uses block, uploaded bytes and speed; "log" uses level and message; "error"
        /// uses message; "done" uses the totals. Fields absent from a line keep their defaults.
        /// </summary>
        private class UploadOutput
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("block_index")]
            public int BlockIndex { get; set; }

            [JsonProperty("uploaded_bytes")]
            public long UploadedBytes { get; set; }

            [JsonProperty("total_bytes")]
            public long TotalBytes { get; set; }

            [JsonProperty("speed_mbps")]
            public double SpeedMbps { get; set; }

            [JsonProperty("avg_speed_mbps")]
            public double AvgSpeedMbps { get; set; }

            [JsonProperty("percent")]
            public float Percent { get; set; }

            [JsonProperty("level")]
            public string Level { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("elapsed_secs")]
            public double ElapsedSecs { get; set; }

            [JsonProperty("failed_chunks")]
            public int FailedChunks { get; set; }
        }

        public event EventHandler TransferCompleted;
        public event EventHandler TransferErrored;
        public event EventHandler TransferTimeout;
        public event EventHandler TransferCancel;
        public event EventHandler ProcessChanged;

        public int BlockIndex { get; set; }
        public long StartPosition { get; set; }
        public long BlockSize { get; set; }
        /// <summary>
        /// Bytes uploaded past StartPosition, as set from progress lines; the sum StartPosition +
        /// OffsetPosition is passed as --position on the next Start.
        /// </summary>
        public long OffsetPosition { get; set; }
        public int ThreadIndex { get; set; }
        public int? DataCenter { get; set; }
        public int Server { get; set; }
        public string UserLineTag { get; set; }
        public bool IsTest { get; set; }
        public bool IsBusy { get; private set; }
        public bool IsPaused { get; set; }
        public string ErrorMsg { get; private set; }
        public int ErrorCode { get; private set; }
        public TransferItemBase TransferItemBase { get; set; }
        public string TransferUID { get; set; }
        public double Speed { get { return _currentSpeed; } }
        /// <summary>
        /// Measured from _beginTime, which each Start resets.
        /// </summary>
        public TimeSpan HttpUsingTime { get { return DateTime.Now - _beginTime; } }
        public DateTime BeginTime { get { return _beginTime; } }

        private Process _process;
        private CancellationTokenSource _cts;
        private UploadTask _uploadTask;
        private DateTime _beginTime = DateTime.Now;
        private long _uploadedBytes;
        private double _currentSpeed;
        /// <summary>
        /// Written by Stop on the caller's thread and read by the worker after the process exits.
        /// </summary>
        private volatile bool _stopRequested;

        /// <summary>
        /// TransferItemBase must be an UploadTask, or the cast throws here, synchronously. Because
        /// the token is also passed to Task.Run, a cancel before the task is scheduled skips
        /// ExecuteUpload and raises no event.
        /// </summary>
        public void Start()
        {
            _uploadTask = (UploadTask)TransferItemBase;
            _cts = new CancellationTokenSource();
            _beginTime = DateTime.Now;
            IsBusy = false;

            Task.Run(() => ExecuteUpload(_cts.Token), _cts.Token);
        }

        private async Task ExecuteUpload(CancellationToken cancellationToken)
        {
            try
            {
                // If the uploader is missing from the base directory, nothing is started and the
                // error event is raised at once.
                string uploaderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kx-uploader.exe");

                if (!File.Exists(uploaderPath))
                {
                    ErrorMsg = "未找到 kx-uploader.exe";
                    this.LogFast(Logger.Error, "【上传引擎二】未找到上传工具",
                        "路径:" + uploaderPath,
                        "任务ID:" + string.Join(",", _uploadTask.TaskIdList));

                    TransferErrored?.Invoke(this, EventArgs.Empty);
                    return;
                }

                string args = BuildCommandLineArgs();
                // The logged command is rebuilt with hideSecrets, so the session cookie shows as
                // *** in the log while the real value goes to the process.
                this.LogFast(Logger.Info, "【上传引擎二】启动命令行上传",
                    "任务ID:" + string.Join(",", _uploadTask.TaskIdList),
                    $"块索引:{BlockIndex}",
                    "文件:" + Path.GetFileName(_uploadTask.Filename),
                    "命令:" + uploaderPath + " " + BuildCommandLineArgs(true));

                // UseShellExecute must be false for the redirects to work; standard output is
                // decoded as UTF-8 because it is read as JSON lines.
                _process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = uploaderPath,
                        Arguments = args,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        StandardOutputEncoding = Encoding.UTF8
                    }
                };

                _process.Start();
                // Standard error is drained asynchronously so the child does not block on a full
                // pipe; with no ErrorDataReceived handler, its lines are discarded.
                _process.BeginErrorReadLine();

                // Stop may have run before _process was assigned and found nothing to kill.
                if (cancellationToken.IsCancellationRequested)
                {
                    KillUploaderProcess();
                }

                // Returns at end of stream or on cancellation; killing the process closes the
                // pipe, which ends the loop.
                await ReadOutputAsync(_process.StandardOutput, cancellationToken);

                // ExitCode can only be read once the process has exited.
                _process.WaitForExit();

                // Checked before the exit code because a killed process usually exits non-zero and
                // must be reported as a cancel, not an error; IsPaused alone also counts.
                if (_stopRequested || cancellationToken.IsCancellationRequested || IsPaused)
                {
                    this.LogFast(Logger.Info, "【上传引擎二】上传已暂停",
                        "任务ID:" + string.Join(",", _uploadTask.TaskIdList),
                        $"块索引:{BlockIndex}",
                        $"位置:{StartPosition + OffsetPosition}");

                    TransferCancel?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // Only the exit code decides success; an earlier "error" line does not stop a zero
                // exit from completing, and a failure overwrites that line's ErrorMsg.
                if (_process.ExitCode == 0)
                {
                    this.LogFast(Logger.Info, "【上传引擎二】上传完成",
                        "任务ID:" + string.Join(",", _uploadTask.TaskIdList),
                        $"块索引:{BlockIndex}");

                    TransferCompleted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    ErrorMsg = $"上传失败，退出码: {_process.ExitCode}";
                    this.LogFast(Logger.Error, "【上传引擎二】上传失败",
                        "任务ID:" + string.Join(",", _uploadTask.TaskIdList),
                        $"退出码:{_process.ExitCode}",
                        "错误:" + ErrorMsg);

                    TransferErrored?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (OperationCanceledException)
            {
                this.LogFast(Logger.Info, "【上传引擎二】上传已取消",
                    "任务ID:" + string.Join(",", _uploadTask.TaskIdList));

                TransferCancel?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exp)
            {
                ErrorMsg = exp.Message;
                this.LogFast(Logger.Error, "【上传引擎二】上传异常",
                    "任务ID:" + string.Join(",", _uploadTask.TaskIdList),
                    $"异常:{exp}");

                TransferErrored?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                // Runs on every path, including the early return for a missing uploader.
                IsBusy = false;
                _process?.Dispose();
            }
        }

        /// <summary>
        /// Example: cookies "Session=abc; Path=/", one task id 7, StartPosition 0, OffsetPosition
        /// 5242880, BlockIndex 0 give --cookie "abc" --file … --filename … --id 7 --total-size …
        /// --position 5242880 --chunk-size 10 --concurrency 8. Position and block index are left
        /// out when zero.
        /// </summary>
        private string BuildCommandLineArgs(bool hideSecrets = false)
        {
            var args = new StringBuilder();

            bool isSandbox = Application.Current?.GetIApp()?.IsSandBox == true;
            string cookies = ApiBasic.Cookies;

            if (!string.IsNullOrEmpty(cookies))
            {
                // Only the first ';'-separated cookie is sent, whatever its name; a leading
                // "Session=" is stripped so only the value remains.
                string sessionCookie = cookies.Split(';')[0].Trim();
                if (sessionCookie.StartsWith("Session="))
                {
                    sessionCookie = sessionCookie.Substring("Session=".Length);
                }
                args.Append($"--cookie \"{(hideSecrets ? "***" : EscapeArgument(sessionCookie))}\" ");
            }

            args.Append($"--file \"{EscapeArgument(_uploadTask.Filename)}\" ");
            args.Append($"--filename \"{EscapeArgument(Path.GetFileName(_uploadTask.Filename))}\" ");

            if (isSandbox)
            {
                args.Append("--sandbox ");
            }

            foreach (long taskId in _uploadTask.TaskIdList)
            {
                args.Append($"--id {taskId} ");
            }

            args.Append($"--total-size {_uploadTask.FileSize} ");

            if (StartPosition + OffsetPosition > 0)
            {
                args.Append($"--position {(StartPosition + OffsetPosition)} ");
            }

            if (BlockIndex > 0)
            {
                args.Append($"--block-index {BlockIndex} ");
            }

            args.Append("--chunk-size 10 ");
            args.Append("--concurrency 8 ");

            // Trim removes the trailing space left by each Append.
            return args.ToString().Trim();
        }

        /// <summary>
        /// Escapes text for use inside double quotes under the Windows command-line parsing rules.
        /// Backslashes before a quote are doubled plus one so the quote stays literal; backslashes
        /// before other characters stay as they are. Example: a"b becomes a\"b. Null becomes empty.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? string.Empty;
            }

            var escaped = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                }
                else if (ch == '"')
                {
                    escaped.Append('\\', backslashes * 2 + 1);
                    escaped.Append('"');
                    backslashes = 0;
                }
                else
                {
                    escaped.Append('\\', backslashes);
                    escaped.Append(ch);
                    backslashes = 0;
                }
            }
            // Trailing backslashes are doubled because the caller appends the closing quote:
            // C:\dir\ becomes C:\dir\\, which parses back to C:\dir\.
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }

        /// <summary>
        /// Blank lines are skipped. A line that fails to parse or handle is logged and skipped, so
        /// reading continues. Cancellation is only checked between lines.
        /// </summary>
        private async Task ReadOutputAsync(StreamReader reader, CancellationToken cancellationToken)
        {
            while (!reader.EndOfStream && !cancellationToken.IsCancellationRequested)
            {
                string line = await reader.ReadLineAsync();
                if (!string.IsNullOrWhiteSpace(line))
                {
                    try
                    {
                        var output = JsonConvert.DeserializeObject<UploadOutput>(line);
                        HandleOutput(output);
                    }
                    catch (Exception ex)
                    {
                        this.LogFast(Logger.Error, "【上传引擎二】解析输出失败",
                            "任务ID:" + string.Join(",", _uploadTask.TaskIdList),
                            "输出:" + line,
                            "异常:" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown types are ignored. Handlers of ProcessChanged run on the worker thread.
        /// </summary>
        private void HandleOutput(UploadOutput output)
        {
            switch (output.Type)
            {
                case "progress":
                    _uploadedBytes = output.UploadedBytes;
                    _currentSpeed = ConvertMbpsToBytesPerSecond(output.SpeedMbps);
                    // uploaded_bytes is treated as an absolute file offset. Example: StartPosition
                    // 10485760 and uploaded 15728640 give OffsetPosition 5242880; a negative
                    // difference is clamped to 0.
                    OffsetPosition = Math.Max(0, output.UploadedBytes - StartPosition);
                    BlockIndex = output.BlockIndex;
                    IsBusy = false;
                    ProcessChanged?.Invoke(this, EventArgs.Empty);
                    break;

                case "log":
                    // Warnings are logged at error level too.
                    if (output.Level == "error" || output.Level == "warn")
                    {
                        this.LogFast(Logger.Error, "【上传引擎二】" + output.Message,
                            "任务ID:" + string.Join(",", _uploadTask.TaskIdList));
                    }
                    else
                    {
                        this.LogFast(Logger.Info, "【上传引擎二】" + output.Message,
                            "任务ID:" + string.Join(",", _uploadTask.TaskIdList));
                    }
                    break;

                // Only recorded here; the outcome still comes from the exit code.
                case "error":
                    ErrorMsg = output.Message;
                    break;

                // Raises no event; TransferCompleted waits for the process to exit with code 0.
                case "done":
                    _currentSpeed = ConvertMbpsToBytesPerSecond(output.AvgSpeedMbps);
                    IsBusy = false;
                    this.LogFast(Logger.Info, "【上传引擎二】上传完成统计",
                        "任务ID:" + string.Join(",", _uploadTask.TaskIdList),
                        "总大小:" + output.TotalBytes.ToShowSizeText(),
                        $"耗时:{output.ElapsedSecs:F2}秒",
                        $"平均速度:{output.AvgSpeedMbps:F2}MB/s",
                        $"失败块数:{output.FailedChunks}");
                    break;
            }
        }

        /// <summary>
        /// The flags are set before cancelling and killing, so the worker sees them when the output
        /// ends. Any exception is logged, not thrown.
        /// </summary>
        public void Stop()
        {
            try
            {
                _stopRequested = true;
                IsPaused = true;
                IsBusy = false;
                _cts?.Cancel();
                KillUploaderProcess();
            }
            catch (Exception exp)
            {
                this.LogFast(Logger.Error, "【上传引擎二】停止上传失败",
                    "任务ID:" + string.Join(",", _uploadTask?.TaskIdList),
                    "异常:" + exp.Message);
            }
        }

        public void Pause()
        {
            Stop();
        }

        /// <summary>
        /// Only clears the flag and does not restart the upload; the caller must call Start again.
        /// </summary>
        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Lets a caller raise one more progress notification, for example after the final state is
        /// set.
        /// </summary>
        public void LastProcessChange()
        {
            ProcessChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Non-positive input gives 0. Example: 8 gives 8 × 1024 × 1024 / 8 = 1048576 bytes per
        /// second.
        /// </summary>
        private static double ConvertMbpsToBytesPerSecond(double mbps)
        {
            if (mbps <= 0) return 0;
            return mbps * 1024 * 1024 / 8;
        }

        private void KillUploaderProcess()
        {
            // A local copy keeps the target fixed even if _process is reassigned meanwhile.
            var process = _process;
            if (process == null)
            {
                return;
            }

            try
            {
                // HasExited throws for a process that has not started or was disposed; that case
                // is treated as nothing to kill.
                if (process.HasExited)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                // Process.Kill(bool) exists only on some runtimes and also ends child processes
                // when passed true; it is looked up by reflection, and plain Kill is used where it
                // is absent.
                MethodInfo killEntireProcessTreeMethod = typeof(Process)
                    .GetMethods()
                    .FirstOrDefault(m => m.Name == "Kill" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(bool));

                if (killEntireProcessTreeMethod != null)
                {
                    killEntireProcessTreeMethod.Invoke(process, new object[] { true });
                }
                else
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {
                // If the tree kill fails, a plain Kill is tried, and any error from it is ignored.
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // Waits at most three seconds for the exit, so Stop can block for that long.
                process.WaitForExit(3000);
            }
            catch (Exception)
            {
            }
        }
    }
}
