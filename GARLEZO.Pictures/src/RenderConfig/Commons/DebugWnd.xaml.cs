/*
 * A debug window for a render pipe: it shows a timestamped log of pipe traffic, lets a maintainer
 * compose and send messages by hand, and offers preset payloads in a popup. Pipe events reach the
 * static DebugLogShow through handlers that RegisterPipe attaches. Each entry is written to the
 * logger and appended to a static history list under a lock. It is then drawn in the open window,
 * if any, through the Dispatcher. The window is used as a single instance through Current, and
 * _cur is cleared on close. On each load the window replays the history and builds check boxes and
 * buttons from the two static custom maps, so those maps should be assigned before the window
 * loads.
 */
using SolreRa.Shared.Models;
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Shell;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GARLEZO.RenderConfig.Commons
{
    /// <summary>
    /// DebugWnd.xaml 的交互逻辑
    /// </summary>
    public partial class DebugWnd : Window
    {
        /// <summary>
        /// The one live instance. The constructor sets it and Closed clears it, so Current builds a
        /// fresh window after the previous one has closed.
        /// </summary>
        private static DebugWnd _cur = null;
        /// <summary>
        /// History shared by every instance and also used as the lock object. It is only appended
        /// to here, so reopening the window replays every pipe entry logged since startup.
        /// </summary>
        static List<DebugLogModel> lstHis = new List<DebugLogModel>()
        {
        };

        /// <summary>
        /// Set from a check box in this window, with an indeterminate box stored as false.
        /// </summary>
        public static bool NotClosedMainWnd { get; set; }
        /// <summary>
        /// Raised with the state of the ckLockMaxWnd check box each time that box is clicked.
        /// </summary>
        public static event EventHandler<bool> MaxMainWndStatus;
        /// <summary>
        /// Raised with the key, not the label, of a clicked custom check box. The checked state
        /// itself is not passed.
        /// </summary>
        public static event EventHandler<string> EventChecked;

        public static DebugWnd Current
        {
            get
            {
                // The instance is only created here, not shown. Callers decide when to call Show.
                if (_cur == null)
                {
                    _cur = new DebugWnd();
                }
                return _cur;
            }
        }

        public DebugWnd()
        {
            // Any directly constructed DebugWnd replaces the current instance as well.
            _cur = this;
            Closed += DebugWnd_Closed;
            Loaded += DebugWnd_Loaded;
            InitializeComponent();
        }

        public static void WriteLine(string wl)
        {
            // The work is posted to the window's dispatcher, so this can be called from any
            // thread. The entry is only drawn and is never added to lstHis, so it is not replayed
            // when the window is reopened.
            Current.Dispatcher.InvokeAsync(() => {
                Current.LogShowModel(new DebugLogModel()
                {
                    Content = wl,
                    Cate = "log.info",
                    EventName = "",
                    Time = DateTime.Now,
                });
            });
        }

        /// <summary>
        /// 手动操作
        /// </summary>
        public static Dictionary<string, string> CustomEventCheckMap { get; set; }
        /// <summary>
        /// 手动操作
        /// </summary>
        public static Dictionary<string, Action> CustomEventHandleMap { get; set; }

        /// <summary>
        /// Loaded runs again each time the window is loaded. Because Closed clears _cur, a new
        /// window gets a full replay plus freshly built preset and custom controls.
        /// </summary>
        private void DebugWnd_Loaded(object sender, RoutedEventArgs e)
        {
            //历史记录
            lock (lstHis)
            {
                // The lock is held for the whole replay. DebugLogShow calls from pipe threads
                // therefore wait, and no entry is added to the list while it is being enumerated.
                foreach (var item in lstHis)
                {
                    LogShowModel(item);
                }
            }

            #region 展示收发发送过的消息
            // Each preset becomes a button in the history popup. Clicking it copies Content,
            // EventName, Dir and Type into the input controls for editing and sending; nothing is
            // sent on click.
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"main\":{\"Items\":[{\"Key\":\"rendTimeType\",\"Value\":\"1\"},{\"Key\":\"soft\",\"Value\":\"3ds Max 2020\"},{\"Key\":\"renderoutputfilename\",\"Value\":\"C:\\\\a.png\"},{\"Key\":\"softVersion\",\"Value\":\"3ds Max 2020\"},{\"Key\":\"pluginShow\",\"Value\":\"VRay\"},{\"Key\":\"plugin\",\"Value\":\"vray\"},{\"Key\":\"pluginVersion\",\"Value\":\"5.10.02\"},{\"Key\":\"maxHeight\",\"Value\":\"32768\"},{\"Key\":\"height\",\"Value\":\"1000\"},{\"Key\":\"maxWidth\",\"Value\":\"32768\"},{\"Key\":\"width\",\"Value\":\"1\"},{\"Key\":\"aspect\",\"Value\":\"0.001\"},{\"Key\":\"maxFilePath\",\"Value\":\"D:\\\\我的文档\\\\Documents\\\\3ds Max 2020\\\\scenes\\\\aaa2.max\"},{\"Key\":\"unitsType\",\"Value\":\"millimeters\"},{\"Key\":\"aspectlock\",\"Value\":\"0\"},{\"Key\":\"firstEngine\",\"Value\":\"2\"},{\"Key\":\"secondEngine\",\"Value\":\"3\"},{\"Key\":\"image_sampler_type\",\"Value\":\"3\"},{\"Key\":\"crtimeHourlimit\",\"Value\":\"\"},{\"Key\":\"crpasslimit\",\"Value\":\"\"},{\"Key\":\"crnoiselimit\",\"Value\":\"\"},{\"Key\":\"fstimelimit\",\"Value\":\"\"},{\"Key\":\"fsnoisethreshold\",\"Value\":\"10\"},{\"Key\":\"gammaCheck\",\"Value\":\"1\"},{\"Key\":\"gamma\",\"Value\":\"2.2\"}]},\"cama\":{\"Items\":[{\"Key\":\"0-name\",\"Value\":\"PhysCamera001\"},{\"Key\":\"0-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"2-name\",\"Value\":\"PhysCamera002\"},{\"Key\":\"2-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"3-name\",\"Value\":\"PhysCamera003\"},{\"Key\":\"3-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"1-name\",\"Value\":\"PhysCamera005\"},{\"Key\":\"1-info\",\"Value\":\"3000*1000*0\"}]}}",
                Dir = 1,
                EventName = "basics",
                Type = 0,
            }, "1. 基本测试数据(vray)");
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"main\":{\"Items\":[{\"Key\":\"rendTimeType\",\"Value\":\"1\"},{\"Key\":\"soft\",\"Value\":\"3ds Max 2020\"},{\"Key\":\"renderoutputfilename\",\"Value\":\"C:\\\\a.png\"},{\"Key\":\"softVersion\",\"Value\":\"3ds Max 2020\"},{\"Key\":\"pluginShow\",\"Value\":\"CR\"},{\"Key\":\"plugin\",\"Value\":\"corona\"},{\"Key\":\"pluginVersion\",\"Value\":\"5.10.02\"},{\"Key\":\"maxHeight\",\"Value\":\"32768\"},{\"Key\":\"height\",\"Value\":\"1000\"},{\"Key\":\"maxWidth\",\"Value\":\"32768\"},{\"Key\":\"width\",\"Value\":\"1\"},{\"Key\":\"aspect\",\"Value\":\"0.001\"},{\"Key\":\"crtimeHourlimit\", \"Value\": \"3000\"},{\"Key\":\"crpasslimit\", \"Value\": \"1\"},{\"Key\":\"crnoiselimit\", \"Value\": \"0.0\"},{\"Key\":\"maxFilePath\",\"Value\":\"D:\\\\我的文档\\\\Documents\\\\3ds Max 2020\\\\scenes\\\\aaa2.max\"},{\"Key\":\"unitsType\",\"Value\":\"millimeters\"},{\"Key\":\"aspectlock\",\"Value\":\"0\"},{\"Key\":\"firstEngine\",\"Value\":\"2\"},{\"Key\":\"secondEngine\",\"Value\":\"3\"},{\"Key\":\"image_sampler_type\",\"Value\":\"3\"},{\"Key\":\"crtimeHourlimit\",\"Value\":\"\"},{\"Key\":\"crpasslimit\",\"Value\":\"3000\"},{\"Key\":\"crnoiselimit\",\"Value\":\"\"},{\"Key\":\"fstimelimit\",\"Value\":\"\"},{\"Key\":\"fsnoisethreshold\",\"Value\":\"10\"},{\"Key\":\"gammaCheck\",\"Value\":\"1\"},{\"Key\":\"gamma\",\"Value\":\"2.2\"}]},\"cama\":{\"Items\":[{\"Key\":\"0-name\",\"Value\":\"PhysCamera001\"},{\"Key\":\"0-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"2-name\",\"Value\":\"PhysCamera003\"},{\"Key\":\"2-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"3-name\",\"Value\":\"PhysCamera004\"},{\"Key\":\"3-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"1-name\",\"Value\":\"PhysCamera005\"},{\"Key\":\"1-info\",\"Value\":\"3000*1000*0\"}]}}",
                Dir = 1,
                EventName = "basics",
                Type = 0,
            }, "1. 基本测试数据(cr)");
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"main\":{\"Items\":[{\"Key\":\"rendTimeType\",\"Value\":\"1\"},{\"Key\":\"soft\",\"Value\":\"3ds Max 2020\"},{\"Key\":\"renderoutputfilename\",\"Value\":\"C:\\\\a.png\"},{\"Key\":\"softVersion\",\"Value\":\"3ds Max 2020\"},{\"Key\":\"pluginShow\",\"Value\":\"fstorm\"},{\"Key\":\"plugin\",\"Value\":\"fstorm\"},{\"Key\":\"pluginVersion\",\"Value\":\"5.10.02\"},{\"Key\":\"maxHeight\",\"Value\":\"32768\"},{\"Key\":\"height\",\"Value\":\"1000\"},{\"Key\":\"maxWidth\",\"Value\":\"32768\"},{\"Key\":\"width\",\"Value\":\"1\"},{\"Key\":\"aspect\",\"Value\":\"0.001\"},{\"Key\":\"maxFilePath\",\"Value\":\"D:\\\\我的文档\\\\Documents\\\\3ds Max 2020\\\\scenes\\\\aaa2.max\"},{\"Key\":\"unitsType\",\"Value\":\"millimeters\"},{\"Key\":\"aspectlock\",\"Value\":\"0\"},{\"Key\":\"firstEngine\",\"Value\":\"2\"},{\"Key\":\"secondEngine\",\"Value\":\"3\"},{\"Key\":\"image_sampler_type\",\"Value\":\"3\"},{\"Key\":\"fstimeHourlimit\",\"Value\":\"\"},{\"Key\":\"fspasslimit\",\"Value\":\"1\"},{\"Key\":\"fsnoiselimit\",\"Value\":\"\"},{\"Key\":\"fstimelimit\",\"Value\":\"100\"},{\"Key\":\"fsnoisethreshold\",\"Value\":\"10\"},{\"Key\":\"fspasslimit\",\"Value\":\"2\"},{\"Key\":\"gammaCheck\",\"Value\":\"1\"},{\"Key\":\"gamma\",\"Value\":\"2.2\"}]},\"cama\":{\"Items\":[{\"Key\":\"0-name\",\"Value\":\"PhysCamera001\"},{\"Key\":\"0-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"2-name\",\"Value\":\"PhysCamera002\"},{\"Key\":\"2-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"3-name\",\"Value\":\"PhysCamera004\"},{\"Key\":\"3-info\",\"Value\":\"3000*1000*0\"},{\"Key\":\"1-name\",\"Value\":\"PhysCamera005\"},{\"Key\":\"1-info\",\"Value\":\"3000*1000*0\"}]}}",
                Dir = 1,
                EventName = "basics",
                Type = 0,
            }, "1. 基本测试数据(fs)");
            // The status presets carry a single keyword as content and use Type 1, which Btn_Click
            // restores as the second item of comType.
            AddSendHisModel(new SendHisModel()
            {
                Content = "hode",
                Dir = 1,
                EventName = "status",
                Type = 1,
            }, "状态[预处理]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "node",
                Dir = 1,
                EventName = "status",
                Type = 1,
            }, "状态[节点处理]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "params",
                Dir = 1,
                EventName = "status",
                Type = 1,
            }, "状态[参数处理]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "layer",
                Dir = 1,
                EventName = "status",
                Type = 1,
            }, "状态[层处理]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "file",
                Dir = 1,
                EventName = "status",
                Type = 1,
            }, "状态[资源检查]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "modifyFile",
                Dir = 1,
                EventName = "status",
                Type = 1,
            }, "状态[文件处理]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "submit",
                Dir = 1,
                EventName = "status",
                Type = 1,
            }, "状态[保存提交],会关闭程序");
            // The message presets leave Type unset, so it defaults to 0 and comType selects its
            // first item.
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"message\": {\"Items\": [{\"Key\": \"0\", \"Value\": \"C:\\\\1.txt\"},{\"Key\": \"1\", \"Value\": \"C:\\\\2.txt\"},{\"Key\": \"2\", \"Value\": \"C:\\\\3.jpg\"},{\"Key\": \"4\", \"Value\": \"E:\\\\3.jpg\"},{\"Key\": \"10\", \"Value\": \"C:\\\\11.txt\"},{\"Key\": \"11\", \"Value\": \"C:\\\\12.txt\"},{\"Key\": \"12\", \"Value\": \"C:\\\\13.jpg\"},{\"Key\": \"14\", \"Value\": \"E:\\\\13.jpg\"},{\"Key\": \"20\", \"Value\": \"C:\\\\21.txt\"},{\"Key\": \"21\", \"Value\": \"C:\\\\22.txt\"},{\"Key\": \"22\", \"Value\": \"C:\\\\23.jpg\"},{\"Key\": \"24\", \"Value\": \"E:\\\\23.jpg\"}]}}",
                Dir = 1,
                EventName = "file message",
            }, "提示[缺少文件]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"message\": {\"Items\": [{\"Key\": \"0\", \"Value\": \"C:\\\\1.txt\"},{\"Key\": \"1\", \"Value\": \"C:\\\\2.txt\"},{\"Key\": \"2\", \"Value\": \"C:\\\\3.jpg\"},{\"Key\": \"4\", \"Value\": \"E:\\\\3.jpg\"}]}}",
                Dir = 1,
                EventName = "layer message",
            }, "提示[空层警告]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"message\": {\"Items\": [{\"Key\": \"0\", \"Value\": \"消息1\"},{\"Key\": \"1\", \"Value\": \"消息2\"},{\"Key\": \"2\", \"Value\": \"消息3\"},{\"Key\": \"4\", \"Value\": \"消息4\"}]}}",
                Dir = 1,
                EventName = "params message",
            }, "提示[参数有问题]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"message\": {\"Items\": [{\"Key\": \"0\", \"Value\": \"消息1\"},{\"Key\": \"1\", \"Value\": \"消息2\"},{\"Key\": \"2\", \"Value\": \"消息3\"},{\"Key\": \"4\", \"Value\": \"消息4\"}]}}",
                Dir = 1,
                EventName = "node message",
            }, "提示[节点异常]");
            AddSendHisModel(new SendHisModel()
            {
                Content = "{\"message\": {\"Items\": [{\"Key\": \"0\", \"Value\": \"C:\\\\1.txt\"},{\"Key\": \"1\", \"Value\": \"C:\\\\2.txt\"},{\"Key\": \"2\", \"Value\": \"C:\\\\3.jpg\"},{\"Key\": \"4\", \"Value\": \"E:\\\\3.jpg\"}]}}",
                Dir = 1,
                EventName = "hold up",
            }, "提示[异常拦截]，会关闭程序");
            #endregion

            #region 手动控制收发
            //勾选框
            foreach (var ev in CustomEventCheckMap)
            {
                // Style is cleared so the check box uses its default look. Tag keeps the map key
                // that Ck_Click raises, while the map value is only the visible text.
                CheckBox checkBox = new CheckBox()
                {
                    Style = null,
                    Content = ev.Value,
                    Tag = ev.Key,
                };
                checkBox.Click += Ck_Click;
                wpCheck.Children.Add(checkBox);
            }
            //可以向外部传入处理回调
            if (CustomEventHandleMap.Count == 0)
            {
                // The handler area is hidden when no callbacks are registered, so an empty map
                // shows no empty panel.
                wpHandleItems.Visibility = Visibility.Collapsed;
            }
            else
            {
                foreach (var item in CustomEventHandleMap)
                {
                    // Each button runs its own map action, because a C# foreach variable is scoped
                    // to each iteration and each lambda captures a separate item.
                    Button button = new Button()
                    {
                        Style = null,
                        Content = item.Key
                    };
                    button.Click += (ss, ee) => {
                        item.Value();
                    };
                    wpHandleItems.Children.Add(button);
                }
            }
            #endregion
        }

        private void Ck_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the key from CustomEventCheckMap that was set when the box was built.
            var model = (sender as CheckBox).Tag as string;

            EventChecked?.Invoke(this, model);
        }

        private void AddSendHisModel(SendHisModel model, string title)
        {
            // Buttons added here use the default style, unlike the custom check boxes and handler
            // buttons, whose Style is set to null.
            Button button = new Button()
            {
                Content = title,
                Tag = model,
            };
            button.Click += Btn_Click;
            ss.Children.Add(button);
        }

        /// <summary>
        /// Clearing _cur makes Current create a new window next time. It also makes DebugLogShow
        /// skip drawing while no window is open, although it still records to lstHis.
        /// </summary>
        private void DebugWnd_Closed(object sender, EventArgs e)
        {
            _cur = null;
        }

        /// <summary>
        /// Text events carry their event name in P1 and their body in P2. They are logged with the
        /// category "send text".
        /// </summary>
        private static void Current_SendText(object sender, EventTextModel e)
        {
            DebugLogShow(e.Arg.P1, e.Arg.P2, "send text");
        }

        private static void Current_ReceiveTextMsg(object sender, EventTextModel e)
        {
            DebugLogShow(e.Arg.P1, e.Arg.P2, "recv text");
        }
        
        private static void Current_ReceiveTextMsgEnd(object sender, EventTextModel e)
        {
            DebugLogShow(e.Arg.P1, e.Arg.P2, "recv text end");
        }

        /// <summary>
        /// Message events are logged with their EventName and the argument's JSON text from
        /// ToJsonText, under the category "send".
        /// </summary>
        private static void Current_SendMsg(object sender, EventMsgModel e)
        {
            DebugLogShow(e.EventName, e.Arg.ToJsonText(), "send");
        }

        private static void Current_ReceiveMsg(object sender, EventMsgModel e)
        {
            DebugLogShow(e.EventName, e.Arg.ToJsonText(), "recv");
        }

        private static void Current_ReceiveMsgEnd(object sender, EventMsgModel e)
        {
            DebugLogShow(e.EventName, e.Arg.ToJsonText(), "recv end");
        }
        /// <summary>
        /// Each call adds another set of subscriptions, so this should run once; a second call
        /// would log every pipe event twice. It can run before any window exists, because
        /// DebugLogShow only records when no window is open.
        /// </summary>
        public static void RegisterPipe()
        {
            RenderPipe.Current.ReceiveMsg += Current_ReceiveMsg;
            RenderPipe.Current.ReceiveMsgEnd += Current_ReceiveMsgEnd;
            RenderPipe.Current.ReceiveTextMsg += Current_ReceiveTextMsg;
            RenderPipe.Current.ReceiveTextMsgEnd += Current_ReceiveTextMsgEnd;
            RenderPipe.Current.SendMsg += Current_SendMsg;
            RenderPipe.Current.SendText += Current_SendText;
        }

        /// <summary>
        /// Every pipe event goes through three steps: a logger record holding the category, event
        /// name and content; an entry appended to lstHis; and, when a window is open, a draw posted
        /// to its dispatcher.
        /// </summary>
        private static void DebugLogShow(string eventname, string content, string cate)
        {
            Logger.Info.Log(new LogRecordModel()
            {
                BodyList = new List<LogBodyModel>() {
                    new LogBodyModel(cate),
                    new LogBodyModel(eventname),
                    new LogBodyModel(true, content),
                },
            });

            var log = new DebugLogModel()
            {
                EventName = eventname,
                Cate = cate,
                Content = content,
                Time = DateTime.Now,
            };
            // Pipe events may arrive on threads other than the UI thread, so lstHis is guarded by
            // the same lock that the Loaded replay takes.
            lock (lstHis)
            {
                lstHis.Add(log);
            }
            // The local copy keeps the null check and the dispatched call on the same instance,
            // even if Closed clears _cur in between.
            var cur = _cur;
            if (cur != null)
            {
                cur.Dispatcher.InvokeAsync(() =>
                {
                    cur.LogShowModel(log);
                });
            }
        }

        /// <summary>
        /// Builds one three-line block in the rich text box. The first line is the category in dark
        /// red. The second is the event name, a tab and the time to the millisecond in black, for
        /// example "status\t09:05:03.042". The third is the content in gray. The box then scrolls
        /// to show the newest entry.
        /// </summary>
        private void LogShowModel(DebugLogModel log)
        {
            var paragraph = new Paragraph();
            paragraph.Foreground = Brushes.DarkRed;
            paragraph.Inlines.Add(log.Cate + ":");
            paragraph.Inlines.Add(new LineBreak());
            paragraph.Inlines.Add(new Run()
            {
                Foreground = Brushes.Black,
                Text = log.EventName + "\t" + log.Time.ToString("HH:mm:ss.fff"),
            });
            paragraph.Inlines.Add(new LineBreak());
            paragraph.Inlines.Add(new Run()
            {
                Foreground = Brushes.Gray,
                Text = log.Content,
            });
            paragraph.Inlines.Add(new LineBreak());

            txtLogs.Document.Blocks.Add(paragraph);

            txtLogs.ScrollToEnd();
        }

        private void PacketLogBtn_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sd = new SaveFileDialog();
            sd.Filter = "日志包|*.klogpkg";
            // The suggested name is the entry assembly name, an underscore, the current date as
            // yyyyMMdd, and the suffix "_1". The dialog's filter supplies the .klogpkg extension.
            sd.FileName = Assembly.GetEntryAssembly().GetName().Name + "_" + DateTime.Now.ToString("yyyyMMdd") + "_" + 1.ToString();

            if (sd.ShowDialog() == true)
            {
                // The package is built from the configured log path and name into the file chosen
                // in the dialog. Then a completion message is shown and the folder is opened with
                // the file passed in. If the dialog is cancelled, nothing happens.
                LoggerPacket.Packet(LogConfigModel.Default.LogPath, LogConfigModel.Default.LogName, 1, sd.FileName);

                MsgBoxEx.ShowMsg((object)1, "完成", null, null, 0, null, null, null);
                ExplorerEx.OpenDir(System.IO.Path.GetDirectoryName(sd.FileName), sd.FileName, null, null, null);
                return;
            }
        }

        private void ClearLogBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the displayed text is removed. lstHis keeps every entry, so the next load of a
            // window shows them again.
            txtLogs.Document.Blocks.Clear();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var con = txtInput.Text;

            // The two combo boxes are turned into flags: the first item of comdir gives true for
            // the first argument, and the first item of comType gives true for the second.
            RenderPipe.Current.VSend(
                comdir.SelectedIndex == 0,
                comType.SelectedIndex == 0,
                txtEventname.Text, con);

            bool isExist = false;
            // Duplicates are found by content alone. Sending the same text again under another
            // event name, direction or type adds no new history button.
            foreach (Button item in ss.Children)
            {
                var model = item.Tag as SendHisModel;

                if (model.Content == con)
                {
                    isExist = true;
                    break;
                }
            }
            if (!isExist)
            {
                // The new history entry keeps the combo indices as Dir and Type, so Btn_Click can
                // restore the exact selections later.
                Button button = new Button()
                {
                    Content = con,
                    Tag = new SendHisModel()
                    {
                        Content = con,
                        Type = comType.SelectedIndex,
                        Dir = comdir.SelectedIndex,
                        EventName = txtEventname.Text,
                    },
                };
                button.Click += Btn_Click;
                ss.Children.Add(button);
            }

            // The input box is cleared only after the send and the history update, because both
            // read txtInput.Text through con.
            txtInput.Text = string.Empty;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Every button in the history panel carries a SendHisModel in its Tag: presets from
            // AddSendHisModel and sent texts from Button_Click.
            var model = (SendHisModel)(sender as Button).Tag;
            txtInput.Text = model.Content;
            txtEventname.Text = model.EventName;
            // Dir and Type are used directly as combo indices. For example, the presets' Dir of 1
            // selects the second entry of comdir.
            comdir.SelectedIndex = model.Dir;
            comType.SelectedIndex = model.Type;
            // Closing the popup after a pick returns focus to the filled-in input controls.
            his.IsOpen = false;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Toggles the popup that lists preset and previously sent messages.
            his.IsOpen = !his.IsOpen;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // GetValueOrDefault maps an indeterminate check box to false.
            NotClosedMainWnd = (sender as CheckBox).IsChecked.GetValueOrDefault();
        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            MaxMainWndStatus.Invoke(this, ckLockMaxWnd.IsChecked.GetValueOrDefault());
        }
    }

    /// <summary>
    /// One log entry, kept in lstHis and drawn by LogShowModel. Cate holds the label, such as
    /// "recv" or "log.info".
    /// </summary>
    public class DebugLogModel
    {
        public DateTime Time { get; set; }

        public string EventName { get; set; }

        public string Content { get; set; }

        public string Cate { get; set; }
    }

    /// <summary>
    /// A message the history popup can restore. Dir and Type store combo box indices, not named
    /// values.
    /// </summary>
    public class SendHisModel
    {
        public string Content { get; set; }

        public string EventName { get; set; }

        /// <summary>
        /// The selected index of comdir, so 0 means its first item.
        /// </summary>
        public int Dir { get; set; }
        /// <summary>
        /// The selected index of comType. 0 selects its first item, which also makes VSend's second
        /// argument true.
        /// </summary>
        public int Type { get; set; }
    }
}
