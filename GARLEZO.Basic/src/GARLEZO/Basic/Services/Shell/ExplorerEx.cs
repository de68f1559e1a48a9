/*
 * Opens a folder in Windows Explorer, optionally with one file selected. A missing folder is
 * created first unless the caller supplies its own handler, and each failure is reported to the
 * user in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace GARLEZO.Basic.Services.Shell
{
    public static class ExplorerEx
    {
        /// <summary>
        /// 类似跳转到文件夹
        /// </summary>
        public static void OpenDir(string dir, string fileName = null, System.Func<string, bool> folderNotFoundFunc = null, string toolongerrortip = null, Action<string> success = null)
        {
            if (!Directory.Exists(dir))
            {
                SolreRa.Shared.Recorder.Logger.Error.LogFastV("open dir error:", dir, fileName);
                // When folderNotFoundFunc is given, no folder is created, and only a false result
                // from it lets the open go ahead.
                if (folderNotFoundFunc == null)
                {
                    try
                    {
                        // Each creation failure shows a message and returns, so Explorer is not
                        // launched and success is not called.
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    catch (System.IO.PathTooLongException)
                    {
                        MsgBoxEx.ShowMsg(dir, toolongerrortip ?? "文件夹过长");
                        return;
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        MsgBoxEx.ShowMsg(dir, "创建文件夹无权限");
                        return;
                    }
                    catch (System.IO.IOException ex)
                    {
                        MsgBoxEx.ShowMsg(ex, ex.Message);
                        return;
                    }
                }
                else if (folderNotFoundFunc(dir))
                {
                    // 如果有操作更改，返回true，这里不执行打开
                    return;
                }
            }

            try
            {
                string arg;
                if (!string.IsNullOrEmpty(fileName))
                {
                    arg = "";
                    // With a file name, Explorer's /select switch opens the folder holding that
                    // file with the file highlighted; dir itself is not passed.
                    arg = "/select,\"" + fileName + "\"";
                    Process.Start("explorer", arg);
                }
                else
                {
                    Process.Start("explorer", dir);
                }
                // success runs only when Process.Start returns without throwing.
                success?.Invoke(dir);
            }
            catch (Exception)
            {
                MessageBox.Show("调用资源管理器失败，暂无法打开文件夹：\n" + dir + (string.IsNullOrEmpty(fileName) ? "" : "\n并选择文件：\n" + fileName) + "\n请自行处理。");
            }
        }
    }
}
