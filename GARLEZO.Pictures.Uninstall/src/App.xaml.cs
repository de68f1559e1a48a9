/*
 * Runs the uninstaller in one of three modes chosen by its command-line arguments, after refusing
 * to start while the client's named mutex exists. With "-cf" it renames the "unins" files in its
 * own folder to "-t" names, moves GARLEZO.Pictures.Uninstall.exe into the old uninstaller's name,
 * and exits. Without "realstart" it copies itself and Newtonsoft.Json.dll into a timestamped temp
 * folder, relaunches that copy with "realstart" and its install folder, and exits. Only with
 * "realstart" does it record the "-t.exe" path and continue normal WPF startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace GARLEZO.Pictures.Uninstall
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set only in realstart mode; for an executable named X.exe launched with install folder
        /// D, it becomes D\X-t.exe.
        /// </summary>
        public static string UninstallExefilename { get; set; }

        /// <summary>
        /// 临时文件夹所在路径
        /// </summary>
        public static string TmpFolderPath { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // 程序正在运行时无法卸载
            if (Mutex.TryOpenExisting(@"Mutex-GARLEZO.Client.Pictures2e90732f-d9de-4bbb-b34c-135b095395d0", out _))
            {
                MessageBox.Show("客户端运行中，请先关闭再卸载。");
                // Shutdown does not end this method, so each early exit also needs the return that
                // follows it.
                Shutdown();
                return;
            }

            // 创建临时文件夹
            string tempFolderPath = Path.GetTempPath();
            string tempFolderName = "GARLEZO.Uninstall " + DateTime.Now.ToString("yyyyMMddHHmmss");
            string tempFolderFullName = Path.Combine(tempFolderPath, tempFolderName);
            // Assigned in every mode, though the folder is created only on the first launch.
            TmpFolderPath = tempFolderFullName;

            // 获取应用程序路径
            string mainModuelPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            string appExeFileName = Path.GetFileName(mainModuelPath);
            string appPath = Path.GetDirectoryName(mainModuelPath);

            string[] args = e.Args;

            // 参数为-cf时执行文件搬移
            if (args.Contains("-cf"))
            {
                try
                {
                    // 卸载工具文件路径
                    string appNewFileName = Path.Combine(appPath, "GARLEZO.Pictures.Uninstall.exe");
                    string oldAppFileName = "";

                    // 卸载信息以及确认卸载功能改名
                    foreach (string fileNamePath in Directory.GetFiles(appPath, "unins*"))
                    {
                        string fileName = Path.GetFileNameWithoutExtension(fileNamePath);
                        
                        // 卸载文件
                        if (fileName.Length == 8)
                        {
                            string fileExtension = Path.GetExtension(fileNamePath).ToLower();
                            if(fileExtension == ".exe")
                            {
                                // Only .exe files of at least 1,048,576 bytes count as the old
                                // uninstaller; if several qualify, the last one enumerated is
                                // remembered.
                                if(new FileInfo(fileNamePath).Length >= 1024 * 1024)
                                {
                                    oldAppFileName = fileNamePath;
                                    try
                                    {
                                        File.Move(fileNamePath, Path.Combine(appPath, fileName + "-t" + fileExtension));
                                    }
                                    catch(IOException)
                                    {
                                    }
                                    catch(UnauthorizedAccessException)
                                    {
                                    }
                                }
                            }
                            else if(fileExtension == ".dat")
                            {
                                try
                                {
                                    File.Move(fileNamePath, Path.Combine(appPath, fileName + "-t" + fileExtension));
                                }
                                catch (IOException)
                                {
                                }
                                catch (UnauthorizedAccessException)
                                {
                                }
                            }
                        }
                    }
                    // 卸载程序改名
                    try
                    {
                        // If no .exe qualified, oldAppFileName is still empty, so this Move throws
                        // ArgumentException, which the outer catch absorbs.
                        File.Move(appNewFileName, oldAppFileName);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                catch
                {
                }
                Shutdown();
                return;
            }

            // 参数不包含realstart时代表还没复制到临时文件夹
            if (!args.Contains("realstart"))
            {
                try
                {
                    Directory.CreateDirectory(tempFolderFullName);
                }
                catch
                {
                    Shutdown();
                    return;
                }
                var copyFileNames = new List<string>
                {
                    "Newtonsoft.Json.dll"
                };

                // 将自身放在最前面
                copyFileNames.Insert(0, appExeFileName);

                foreach (string fileName in copyFileNames)
                {
                    try
                    {
                        File.Copy(Path.Combine(appPath, fileName), Path.Combine(tempFolderFullName, fileName));
                    }
                    catch
                    {
                        //ignore
                    }
                }
                // The install folder is quoted so that paths with spaces arrive as a single
                // argument; it becomes args[1] in the relaunched process.
                System.Diagnostics.Process.Start(Path.Combine(tempFolderFullName, copyFileNames[0]), $"realstart \"{appPath}\"");

                Shutdown();
                return;
            }

            // 真正的逻辑

            // 调试模式使用的文件为卸载工具名.exe, 发布模式应该是app名-t.exe
            string uninstallExefilenameNoEx = Path.GetFileNameWithoutExtension(mainModuelPath); // 得到不含扩展名的名字
            // Relies on the argument order set by the relaunch, with "realstart" at args[0] and
            // the install folder at args[1].
            UninstallExefilename = Path.Combine(args[1], uninstallExefilenameNoEx + "-t.exe");

            // Only the realstart path reaches this call, so the application's normal startup
            // happens only in that mode.
            base.OnStartup(e);
        }
    }
}
