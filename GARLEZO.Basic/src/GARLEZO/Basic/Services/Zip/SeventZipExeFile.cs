/*
 * Packs a list of files into a 7z archive by running an external 7z.exe on a background thread and
 * watching its output. The source-to-target name pairs are written as "source>target" lines to a
 * temporary list file, which 7z reads through its @ argument. The worker thread reports through a
 * shared status code: -1 means no result yet, 1 success, 2 cancelled, 3 progress seen, 4 failed.
 * The caller polls that code for up to 30 seconds and blocks until exit only while progress is
 * being reported. It then turns the exit code into an error message and deletes both temporary
 * files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using SolreRa.Shared.Recorder;

namespace GARLEZO.Basic.Services.Zip
{
    public static class SeventZipExeFile
    {
        /// <summary>
        /// Filled from Environment.ProcessorCount on the first call that finds it at 0, then kept
        /// for later calls.
        /// </summary>
        public static int CpuCount = 0;
        public static int SevenZipThread { get; set; } // 设置线程数，0表示不设置
        /// <summary>
        /// Minimum gap between two progress callbacks, so sizeFileFunc runs at most about twice a
        /// second.
        /// </summary>
        static TimeSpan blank = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Resolved on first use to BaseDirectory\7z\7z.exe and cached for later calls.
        /// </summary>
        static string SevenZipExeFileName = null;
        /// <summary>
        /// Writes one list-file line in the form "source&gt;target" followed by a newline.
        /// </summary>
        private static void Build(this StringBuilder sb, string nameBegin, string nameEnd)
        {
            sb.Append(nameBegin);
            sb.Append(">");
            sb.Append(nameEnd);
            sb.Append("\n");
        }
        /// <summary>
        /// Overload for callers that don't need the error text; it discards the out message.
        /// </summary>
        public static bool ZipFiles(string[] filelist, string fileName, Func<string, string> filenamefunc, Func<long, bool> sizeFileFunc, List<string> folderFiles, Dictionary<string, string> changeNameMap, bool tolower)
        {
            return ZipFiles(filelist, fileName, filenamefunc, sizeFileFunc, folderFiles, changeNameMap, tolower, out _);
        }
        /// <summary>
        /// 用7Zip压缩文件
        /// </summary>
        public static bool ZipFiles(string[] filelist, string fileName, Func<string, string> filenamefunc, Func<long, bool> sizeFileFunc, List<string> folderFiles, Dictionary<string, string> changeNameMap, bool tolower, out string errorInfo)
        {
            // Path.GetTempFileName creates an empty file at tempName, and the list goes in a
            // sibling ".txt" file; both are deleted before a normal return.
            errorInfo = null;
            if (changeNameMap == null) changeNameMap = new Dictionary<string, string>();
            var lastChecked = DateTime.MinValue;
            var tempName = Path.GetTempFileName();
            var pathName = tempName + ".txt"; // 创建文件列表
            var mmt = "";
            if (CpuCount == 0) CpuCount = Environment.ProcessorCount;
            // 如果设置了线程参数 且满足条件
            if (CpuCount >= 4 && SevenZipThread != 0)
            {
                // The thread switch is added only on machines with 4 or more logical CPUs.
                // Example: 8 CPUs with SevenZipThread 2 gives " -mmt=5".
                mmt = $" -mmt={CpuCount - SevenZipThread - 1}";
            }
            var cmd = $"a -t7z{mmt} \"{fileName}\" @\"{pathName}\"";
            var sb = new StringBuilder();
            // 添加文件到7z压缩包
            HashSet<string> lows = new HashSet<string>();
            // Targets that collide are dropped, and the first source for a name wins. With
            // tolower, "A.txt" and "a.txt" count as the same name, but the original casing is what
            // gets written.
            if (tolower)
            {
                foreach (var file in filelist)
                {
                    string toFileNameLower = null;
                    // A renamed entry passes its new name through filenamefunc, so the mapping is
                    // applied before the caller's name transform.
                    if (changeNameMap.ContainsKey(file))
                        toFileNameLower = filenamefunc(changeNameMap[file]);
                    else
                        toFileNameLower = filenamefunc(file);
                    if (!lows.Contains(toFileNameLower.ToLower()))
                    {
                        sb.Build(file, toFileNameLower);
                        lows.Add(toFileNameLower.ToLower());
                    }
                }
            }
            else
            {
                foreach (var file in filelist)
                {
                    string toFileNameLower = null;
                    if (changeNameMap.ContainsKey(file))
                        toFileNameLower = filenamefunc(changeNameMap[file]);
                    else
                        toFileNameLower = filenamefunc(file);
                    if (!lows.Contains(toFileNameLower))
                    {
                        sb.Build(file, toFileNameLower);
                        lows.Add(toFileNameLower);
                    }
                }
            }

            //添加文件夹
            if (folderFiles != null && folderFiles.Count > 0)
                foreach (var src in folderFiles)
                    sb.Build(src, src.Substring(0, 1) + src.Substring(2));

            // Appends the list and stops as soon as the file exists, trying at most three times.
            for (int i = 0; i < 3; i++)
            {
                using (var fs = new StreamWriter(pathName, true, Encoding.UTF8)) fs.Write(sb.ToString());
                if (File.Exists(pathName)) break;
            }
            // If the list still can't be written, no process is started and the call returns
            // false.
            if (!File.Exists(pathName))
            {
                MsgBoxEx.ShowMsg(0, "临时文件无法写入");
                try { File.Delete(tempName); } catch (Exception) { }
                return false;
            }
            Logger.Info.LogFast("【7z压缩】临时文件列表已创建", new LoggerArgs(
                "文件:" + pathName,
                $"文件数量:{filelist.Length}",
                "目标压缩包:" + fileName));
            var process = new Process();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            if (SevenZipExeFileName == null)
                SevenZipExeFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z", "7z.exe");
            process.StartInfo.FileName = SevenZipExeFileName;
            process.StartInfo.Arguments = cmd;
            Logger.Info.LogFast("【7z压缩】准备启动压缩进程", new LoggerArgs(
                "7z可执行文件:" + SevenZipExeFileName,
                "命令参数:" + cmd,
                $"CPU线程数:{CpuCount}"));
            var exitCode = -1;
            var status = -1;
            // The thread owns the process and sets status and exitCode. If Start throws, it
            // returns with status still -1, so the caller waits the full 30 seconds.
            new Thread(() =>
            {
                try
                {
                    process.Start();
                }
                catch (Exception)
                {
                    return;
                }
                Logger.Info.Log("【7z压缩】7z进程已启动，开始压缩操作");

                var sbError = new StringBuilder();
                var sbStdErr = new StringBuilder();
                // Stderr is drained asynchronously into its own locked buffer while stdout is read
                // line by line on this thread.
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (sbStdErr) sbStdErr.AppendLine(e.Data); };
                process.BeginErrorReadLine();
                while (!process.StandardOutput.EndOfStream)
                {
                    var line = process.StandardOutput.ReadLine();
                    //进度判断
                    if (line.StartsWith("kx-process:p:"))
                    {
                        status = 3;
                        var time = DateTime.Now;
                        // lastChecked starts at DateTime.MinValue, so the first progress line
                        // always reaches sizeFileFunc.
                        if (time - lastChecked > blank)
                        {
                            lastChecked = time;
                            var fileSize = long.Parse(line.Substring("kx-process:p:".Length));
                            // A true result from sizeFileFunc means cancel: the process is killed
                            // and the thread returns with status 2, leaving exitCode at -1.
                            if (sizeFileFunc?.Invoke(fileSize) == true)
                            {
                                status = 2;
                                Logger.Info.LogFast("【7z压缩】用户取消压缩操作", new LoggerArgs(
                                    $"当前处理大小:{fileSize}字节",
                                    "进程将被终止"));
                                process.Kill();
                                process.Close();
                                Logger.Info.LogFastV("【7z压缩】进程已终止", sbError.ToString());
                                return;
                            }
                        }
                    }
                    else
                    {
                        sbError.AppendLine(line);
                    }
                }
                process.WaitForExit();
                lock (sbStdErr) sbError.Append(sbStdErr.ToString());
                var error = sbError.ToString();
                exitCode = process.ExitCode;
                // Success is decided by this text appearing in the combined output, not by the
                // exit code.
                if (error.Contains("Everything is Ok"))
                {
                    status = 1;
                    Logger.Info.LogFast("【7z压缩】压缩操作成功完成", new LoggerArgs(
                        $"退出代码:{exitCode}",
                        "目标文件:" + fileName));
                }
                else
                {
                    status = 4;
                    Logger.Error.LogFast("【7z压缩】压缩操作失败", new LoggerArgs(
                        $"退出代码:{exitCode}",
                        "7z输出:" + error,
                        "目标文件:" + fileName));
                }
            })
            { IsBackground = true }.Start();

            //最多等30秒, 判断是否异常
            for (int i = 0; i < 60; i++)
            {
                Thread.Sleep(500);
                if (status != -1) break;
            }

            Logger.Info.LogFast("【7z压缩】等待压缩进程完成", new LoggerArgs(
                $"当前状态码:{status}",
                "等待时间:30秒"));

            switch (status)
            {
                case 2: 
                    Logger.Info.Log("【7z压缩】压缩操作被用户取消");
                    break;
                case 1: 
                    Logger.Info.Log("【7z压缩】压缩操作已成功完成");
                    break;
                case -1: 
                    Logger.Error.Log("【7z压缩】压缩进程启动失败或超时无响应");
                    break;
                // Progress has been seen but the run isn't finished, so the call blocks until 7z
                // exits. ExitCode is read here if the worker hasn't set it yet and the run wasn't
                // cancelled.
                case 3: 
                    Logger.Info.Log("【7z压缩】压缩进程正在运行，等待完成");
                    process.WaitForExit(); // 压缩没结束前阻塞
                    if (status != 2 && exitCode == -1) exitCode = process.ExitCode;
                    // Gives the worker a moment to move status from 3 to 1 or 4 before the result
                    // is read.
                    Thread.Sleep(500);
                    break;
                case 4: 
                    Logger.Error.Log("【7z压缩】压缩操作失败，7z返回错误");
                    break;
                default:
                    Logger.Info.LogFast("【7z压缩】未知状态", new LoggerArgs(
                        $"状态码:{status}"));
                    break;
            }
            // Messages are chosen by exit code first; -1 means no code was recorded, such as after
            // a cancel or a failed start.
            if (exitCode == 8)
            {
                errorInfo = "内存不足, 无法执行压缩操作";
                Logger.Error.LogFast("【7z压缩】内存不足导致压缩失败", new LoggerArgs(
                    $"退出代码:{exitCode}",
                    "建议:释放内存后重试"));//内存不足
                MsgBoxEx.ShowMsg(0, "内存不足，无法执行压缩操作");
            }
            else if (exitCode == 2)
            {
                errorInfo = "7z致命错误, 可能原因: 文件被占用、权限不足或磁盘空间不足";
                Logger.Error.LogFast("【7z压缩】7z程序报告致命错误", new LoggerArgs(
                    $"退出代码:{exitCode}",
                    "可能原因:文件被占用、权限不足或磁盘空间不足"));
                MsgBoxEx.ShowMsg(0, "7z压缩报错");
            }
            else if (exitCode != 0 && exitCode != -1)
            {
                errorInfo = $"7z异常退出, 退出代码: {exitCode}";
                Logger.Error.LogFast("【7z压缩】7z程序异常退出", new LoggerArgs(
                    $"退出代码:{exitCode}",
                    $"状态:{status}"));
            }
            else if (status == -1)
            {
                errorInfo = "7z进程启动失败或超时无响应";
            }
            Logger.Info.LogFast("【7z压缩】压缩操作完成", new LoggerArgs(
                $"最终状态:{status}",
                $"退出代码:{exitCode}",
                "操作结果:" + (status == 1 ? "成功" : "失败"),
                "目标文件:" + fileName));
            try { File.Delete(pathName); } catch (Exception) { }
            try { File.Delete(tempName); } catch (Exception) { }
            // Only status 1 counts as success; cancel, failure, timeout and a run still at status
            // 3 all return false.
            return status == 1;
        }
    }
}
