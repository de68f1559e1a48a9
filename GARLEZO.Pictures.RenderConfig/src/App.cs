/*
 * Runs the render configuration window as a helper of a host process. It installs a message-box
 * hook, reads a session id and a host process id from the command line, and listens on a pipe.
 * Text messages with P1 "status" update the main window's status line; "submitEnd" also saves the
 * current configuration before closing, and "error" shows the text and closes. Event messages open
 * dialogs for node, parameter, empty-layer and missing-file problems, then either send the user's
 * choice back over the pipe or close the app. Every close goes through Shutdown2, which a debug
 * flag can block and which first activates the host window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using GARLEZO.Render.Shared.Models;

namespace GARLEZO.Pictures.RenderConfig;

/// <summary>
/// App.xaml 的交互逻辑
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Sets the shared log file name and folder in the constructor, so they are in place before
    /// OnStartup runs.
    /// </summary>
    public App()
    {
        SolreRa.Shared.Models.SolreRaConst.LogFileName = "kx.pic.renderconfig";
        SolreRa.Shared.Models.SolreRaConst.LogPath     = "%temp%\\kx.client\\logs";
    }
    /// <summary>
    /// Host process id taken from the -pid argument. It stays 0 when that argument is absent, and
    /// then the exit watcher is never started.
    /// </summary>
    public static int ProcessId { get; set; }
    /// <summary>
    /// Main window handle of the host process, read once at startup. Shutdown2 switches to it only
    /// when it is non-zero.
    /// </summary>
    public static nint SoftMainWnd { get; set; }
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Routes every MsgBoxEx message into a modal MessageShowDlg owned by the main window,
        // using a fixed title when the message has none.
        MsgBoxEx.MsgShowAction = (m) =>
        {
            var message = new GARLEZO.RenderConfig.Commons.MessageShowDlg()
            {
                MessageList    = [m.Content],
                HandleCategory = GARLEZO.RenderConfig.Commons.MessageShowCategory.Exception,
                Title          = m.Title ?? "星图",
                Owner          = MainWindow
            };
            message.ShowDialog();
        };
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
 
        var guid = "";
        // Arguments are matched by prefix with the value attached, e.g. "-pid1234" gives ProcessId
        // 1234 and "-idabc" gives guid "abc". "-pid" does not start with "-id", so the two never
        // collide. int.Parse throws on a non-numeric pid, and GetProcessById throws when no
        // process has that id.
        foreach (var arg in e.Args)
        {
            if(arg.StartsWith("-id"))
                guid = arg.Substring(3);
            if (arg.StartsWith("-pid"))
            {
                ProcessId  = int.Parse(arg.Substring(4));
                SoftMainWnd = System.Diagnostics.Process.GetProcessById(ProcessId).MainWindowHandle;
            }
        }
        if (ProcessId != 0)
            ProcessLooker();
 
        GARLEZO.RenderConfig.Commons.DebugWnd.RegisterPipe();
        // Connects on the "Pictures" channel with the guid from the arguments, which is empty when
        // no -id was passed.
        GARLEZO.RenderConfig.Commons.RenderPipe.Current.WaitForConnection("Pictures",guid);
        GARLEZO.RenderConfig.Commons.RenderPipe.Current.ReceiveMsg += Current_ReceiveMsg;
        GARLEZO.RenderConfig.Commons.RenderPipe.Current.ReceiveTextMsg += Current_ReceiveTextMsg;
    }

    /// <summary>
    /// Waits for the host on a background thread so the UI thread is not blocked and the thread
    /// does not keep the app alive. A message box reports when the host exits; if the host is
    /// already gone, the ArgumentException text is shown instead.
    /// </summary>
    private void ProcessLooker()
    {
        new System.Threading.Thread(() =>
           {
               try
               {
                   System.Diagnostics.Process.GetProcessById(ProcessId).WaitForExit();
                   MessageBox.Show("max已退出");
               }
               catch (ArgumentException ex)
               {
                   MessageBox.Show(ex.ToString());
               }
           })
           {IsBackground = true}
           .Start();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        base.OnExit(e);
        // Notifies the other end of the pipe with an "exit" text message after the base exit
        // handling has run.
        GARLEZO.RenderConfig.Commons.RenderPipe.Current.SendTextMsg("exit","kx.pictures.renderconfig exited");
    }

    /// <summary>
    /// Dispatcher.Invoke runs the update on the UI thread, so this can be called from the pipe
    /// handlers. It relies on MainWindow being a MainWindow instance.
    /// </summary>
    private void ChangeStatus(string status)
    {
        Dispatcher.Invoke(() =>
        {
            (MainWindow as MainWindow).ChangeStatusShow(status);
        });
    }
    private async void Current_ReceiveTextMsg(object sender, GARLEZO.RenderConfig.Commons.EventTextModel e)
    {
        // P2 carries a stage key. Each known key maps to a fixed label, and any other value is
        // shown unchanged through the default case.
        if (e.Arg.P1 == "status")
        {
            switch (e.Arg.P2)
            {
                case "hode":
                    ChangeStatus("预处理");
                    break;
                case "node":
                    ChangeStatus("节点处理");
                    break;
                case "params":
                    ChangeStatus("参数处理");
                    break;
                case "layer":
                    ChangeStatus("层处理");
                    break;
                case "file":
                    ChangeStatus("资源检查");
                    break;
                case "modifyFile":
                    ChangeStatus("文件处理");
                    break;
                case "submitStart":
                    ChangeStatus("正在提交");
                    break;
                case "getParams":
                    ChangeStatus("获取文件信息");

                    break;
                case "save":
                    ChangeStatus("保存文件");
                    break;
                case "submitEnd":
                    
                    ChangeStatus("提交成功");
                    bool folderExist = false;
                    bool folderFailed = false;
                    // Ends when the folder exists or when CreateDirectory throws. After a
                    // successful create, the next pass finds the folder and sets folderExist, so
                    // the loop normally runs at most twice.
                    while (!folderExist && !folderFailed)
                    {
                        
                        if (!System.IO.Directory.Exists(GARLEZO.Pictures.RenderConfig.MainWindow.ConfigFolderPath))
                        {
                            try
                            {
                                System.IO.Directory.CreateDirectory(GARLEZO.Pictures.RenderConfig.MainWindow.ConfigFolderPath);
                            }
                            catch (Exception)
                            {
                                folderFailed = true;
                            }
                        }
                        else
                        {
                            folderExist = true;
                        }
                    }
                    // The config file is written only when the folder is available, but
                    // SaveLastConfig runs on the UI thread in either case.
                    if (folderExist)
                        System.IO.File.WriteAllText(GARLEZO.Pictures.RenderConfig.MainWindow.ConfigFilePath, Newtonsoft.Json.JsonConvert.SerializeObject(GARLEZO.Pictures.RenderConfig.MainWindow.CurrentConfig));
                    Dispatcher.Invoke(() =>
                    {
                        (MainWindow as MainWindow).SaveLastConfig();
                    });
                    // Waits 400 ms after saving and before Shutdown2; because the handler is async
                    // void, the wait does not block the caller.
                    await Task.Delay(400);
                    Dispatcher.Invoke(() =>
                    {
                        Shutdown2();
                    });
                    break;
                default:
                    ChangeStatus(e.Arg.P2);
                    break;

            }
        }else if (e.Arg.P1 == "error")
        {
            // On "error", shows P2 in the message box hook and then closes through Shutdown2.
            Dispatcher.Invoke(() =>
            {

                MsgBoxEx.ShowMsg(this,e.Arg.P2);
                Shutdown2();

            });
            
        }
    }

    /// <summary>
    /// Shows the full exception text. This handler only reports the failure and does not keep the
    /// process from terminating.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        MessageBox.Show((e.ExceptionObject as Exception).ToString());
    }

    private void Current_ReceiveMsg(object sender, GARLEZO.RenderConfig.Commons.EventMsgModel e)
    {
        // Selects the dialog or update by event name and runs each case on the UI thread. Names
        // not listed here are ignored.
        switch (e.EventName)
        {
            case "basics":
                Dispatcher.Invoke(async () =>
                {
                    // Polls every 100 ms until MainWindow is the app's MainWindow type, because
                    // "basics" can arrive before the window is assigned. The await hands control
                    // back to the UI thread between checks.
                    while (!(MainWindow is GARLEZO.Pictures.RenderConfig.MainWindow))
                    {
                        await Task.Delay(100);
                    }

                    if (MainWindow is MainWindow m)
                    {
                        try
                        {
                            m.UpdateShowInfo(e.Arg);
                        }
                        catch (Exception ex)
                        {
                            // Failures in UpdateShowInfo are passed to the window as text instead
                            // of propagating out of the dispatcher callback.
                            m.DoException(ex.ToString());
                        }
                    }

                });
                break;
            // "hold up" has no continue path: it hides the progress bar, lists the messages, and
            // closes once the dialog is dismissed.
            case "hold up":
                Dispatcher.Invoke(() =>
                {

                    var message = new GARLEZO.RenderConfig.Commons.MessageShowDlg
                    {
                        Title = "错误",
                        MessageList = e.Arg.GetAllValues("message"),
                        HandleCategory = GARLEZO.RenderConfig.Commons.MessageShowCategory.Error,
                        Owner = MainWindow
                    };
                    (MainWindow as MainWindow).HandleProgressBar(false);
                    message.ShowDialog();
                    Shutdown2();
                    
                });

                break;
            case "node message":
                
                Dispatcher.Invoke(() =>
                {
                    
                    var message = new GARLEZO.RenderConfig.Commons.MessageShowDlg
                    {
                        Title          = "节点异常",
                        MessageList    = e.Arg.GetAllValues("message"),
                        HandleCategory = GARLEZO.RenderConfig.Commons.MessageShowCategory.Node,
                        Owner          = MainWindow
                    };
                    (MainWindow as MainWindow).HandleProgressBar(false);
                    message.ShowDialog();
                    // For node issues, only RenderImmediately closes the app. Any other result
                    // turns the progress bar back on and is sent back as text under the same event
                    // name.
                    if (message.Result == GARLEZO.RenderConfig.Commons.MessageResult.RenderImmediately)
                    {
                        Shutdown2();
                        return;
                    }
                    (MainWindow as MainWindow).HandleProgressBar(true);
                    GARLEZO.RenderConfig.Commons.RenderPipe.Current.SendTextMsg(e.EventName, message.Result.ToString());
                    
                });
                break;
            case "params message":
                Dispatcher.Invoke(() =>
                {

                    GARLEZO.RenderConfig.Commons.MessageShowDlg message = new GARLEZO.RenderConfig.Commons.MessageShowDlg
                    {
                        Title = "参数异常",
                        MessageList = e.Arg.GetAllValues("message"),
                        HandleCategory = GARLEZO.RenderConfig.Commons.MessageShowCategory.Param,
                        Owner = MainWindow
                    };
                    (MainWindow as MainWindow).HandleProgressBar(false);
                    message.ShowDialog();
                    // For parameter issues, Cancel is what closes the app; every other result is
                    // returned over the pipe.
                    if (message.Result == GARLEZO.RenderConfig.Commons.MessageResult.Cancel)
                    {
                        Shutdown2();
                        return;
                    }
                    (MainWindow as MainWindow).HandleProgressBar(true);
                    GARLEZO.RenderConfig.Commons.RenderPipe.Current.SendTextMsg(e.EventName, message.Result.ToString());

                });
                break;
            case "layer message":

                Dispatcher.Invoke(() =>
                {

                    GARLEZO.RenderConfig.Commons.MessageShowDlg message = new GARLEZO.RenderConfig.Commons.MessageShowDlg
                    {
                        Title = "空层提示",
                        MessageList = e.Arg.GetAllValues("message"),
                        HandleCategory = GARLEZO.RenderConfig.Commons.MessageShowCategory.Node,
                        Owner = MainWindow
                    };
                    (MainWindow as MainWindow).HandleProgressBar(false);
                    message.ShowDialog();
                    // Empty layers reuse the Node dialog category, and Cancel closes the app as
                    // with parameters.
                    if (message.Result == GARLEZO.RenderConfig.Commons.MessageResult.Cancel)
                    {
                        Shutdown2();
                        return;
                    }
                    (MainWindow as MainWindow).HandleProgressBar(true);
                    GARLEZO.RenderConfig.Commons.RenderPipe.Current.SendTextMsg(e.EventName, message.Result.ToString());

                });
                break;
            case "file message":
                Dispatcher.Invoke(async () =>
                {
                    GARLEZO.RenderConfig.Commons.FilesMissingDlg filesMissingWnd = new GARLEZO.RenderConfig.Commons.FilesMissingDlg
                    {
                        Owner = MainWindow,
                        MissFiles = e.Arg.GetAllValues("message")
                    };
                    (MainWindow as MainWindow).HandleProgressBar(false);
                    // Confirming the missing-files dialog replies with Import. Any other outcome
                    // sends "exit" and closes the app after 400 ms.
                    if (filesMissingWnd.ShowDialog() == true)
                    {
                        (MainWindow as MainWindow).HandleProgressBar(true);
                        GARLEZO.RenderConfig.Commons.RenderPipe.Current.SendTextMsg(e.EventName, GARLEZO.RenderConfig.Commons.MessageResult.Import.ToString());
                    }
                    else
                    {
                        GARLEZO.RenderConfig.Commons.RenderPipe.Current.SendTextMsg("exit","");
                        await Task.Delay(400);
                        Shutdown2();
                    }
                
                });
                break;
        }

    }

    /// <summary>
    /// When the debug flag NotClosedMainWnd is set, only a notice is shown and the app keeps
    /// running. Otherwise the host window is switched to (with the Alt-Tab flag) before Shutdown.
    /// </summary>
    private void Shutdown2()
    {
        if (GARLEZO.RenderConfig.Commons.DebugWnd.NotClosedMainWnd)
        {
            MsgBoxEx.ShowMsg(this, "本应关闭程序，被调试功能阻止\n完成想要操作后请自行关闭插件界面窗口。");
            return;
        }

        if (SoftMainWnd != IntPtr.Zero)
            SwitchToThisWindow(SoftMainWnd, true);
        Shutdown();
    }
    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern int ShowWindow(nint hwnd, int nCmdShow);

    [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern bool SwitchToThisWindow(nint hWnd, bool fAltTab);
}
