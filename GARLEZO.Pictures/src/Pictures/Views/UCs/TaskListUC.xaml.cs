/*
 * Runs a WPF task list page. RefreshTaskList sends a paged, sorted query for either the user's own
 * tasks or all sub-user tasks. GetTaskListItem_Complated turns each returned RenderTaskModel into
 * a TaskVM and binds the new list as both ListVM and dvtMain's source. Push notifications then
 * patch single rows by id on the UI thread through TaskInfoChangeFromId, which can also refetch
 * one task so GetTask_Complated refreshes more fields, posts completion notices and starts
 * auto-downloads. Row buttons and per-row context menus start download, stop, delete, preview,
 * mail and clone actions, and their completion handlers update rows or reload the list.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.Exceptions;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Services;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Picture.Lib.Models;
using GARLEZO.Picture.Lib.Services;
using GARLEZO.Pictures.Views.Wnds;
using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.Services.App;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.ListViewHandlers;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Pictures.Views.UCs
{
    /// <summary>
    /// TaskListUC.xaml 的交互逻辑
    /// 任务列表
    /// </summary>
    public partial class TaskListUC : UserControl, GARLEZO.Basic.Services.App.IContentUC
    {
        /// <summary>
        /// Read only by CreateContextMenu, which appends the send-mail item when this is true.
        /// TaskListUC_Loaded sets it to true and, in the same step, makes the batch mail button and
        /// its rSendMail element visible, so the per-row and batch mail actions appear together.
        /// </summary>
        private bool _showSendToMail = false; // 是否显示邮件操作
        /// <summary>
        /// Name under which this list's refresh blocks are registered with ListViewRefreshEx in the
        /// constructor. RefreshTaskList passes it together with one of the two view keys below, so
        /// the "my" and "su" lists each get their own 10 second block under the same list name.
        /// </summary>
        private const string TaskListViewName = "GARLEZO.Pictures-TaskList";
        private const string TaskListViewType_My = "my";
        private const string TaskListViewType_SubUser = "su";

        /// <summary>
        /// Code-to-text map handed to ErrorCodeMapToMsg.GetErrorMsg by both the batch delete result
        /// handler and the single delete error handler. Code 1 maps to the fixed "delete failed"
        /// text, and other codes are resolved by that helper.
        /// </summary>
        private Dictionary<int, string> deleteErrorMessages = new Dictionary<int, string>() {
            { 1, "删除失败" },
        };

        private class MImgModel
        {
            public DateTime LastSaveTime { get; set; }
            public string SaveFilePath { get; set; }
        }
        /// <summary>
        /// Static, so one map is shared by every TaskListUC instance and outlives a page being
        /// unloaded. Keys are task ids, and MImgModel pairs a save time with a file path for that
        /// task.
        /// </summary>
        private static Dictionary<long, MImgModel> TempSaveImageMap = new Dictionary<long, MImgModel>();
        /// <summary>
        /// Assigned to FileNameFormat of every TaskVM built here: the bound rows in
        /// GetTaskListItem_Complated and the temporary rows built for automatic downloads in
        /// GetTask_Complated. Both download paths therefore receive the same template, with braced
        /// placeholders and one bracketed segment.
        /// </summary>
        const string TaskFileNameFormat = "{outputfilename}-{carmera}-{taskid}[-{chancel}]-{index}{ext}";

        /// <summary>
        /// Counts list requests that ended in a web timeout after their own TimeoutRestartCount
        /// passed 5. GetTaskListItem_Exception falls back to an online refresh when it reaches 3.
        /// GetTaskListItem_Complated and GetTaskListItem_Errored both reset it to 0, so only
        /// consecutive timeouts add up. Example: timeout, timeout, success, timeout leaves it at 1.
        /// </summary>
        int tasklistOfflineTimeoutCount = 0;

        /// <summary>
        /// Rows currently bound to dvtMain. GetTaskListItem_Complated replaces the whole list and
        /// the ItemsSource in one assignment rather than editing it. Every handler that searches
        /// ListVM by Id therefore sees only the rows of the current page, view and time range. A
        /// notification for a task on another page finds no row and changes nothing locally.
        /// </summary>
        List<TaskVM> ListVM = new List<TaskVM>();
        /// <summary>
        /// Data name of the column sent as the first Columns entry in RefreshTaskList, which Order
        /// index 0 points at. ColumnOrder_Click replaces it and OrderColumnDir with the clicked
        /// header and direction. Until then the request sorts by "id" with the enum's default
        /// direction.
        /// </summary>
        string OrderColumnName = "id";
        OrderType OrderColumnDir;
        /// <summary>
        /// Set together by search_Search from the sub-user search box. A non-zero SubuserId adds an
        /// "owner" filter column in the sub-user view of RefreshTaskList. Rows owned by that id get
        /// their owner text rewritten as SubuserUsername(OwnerName) when the two names differ.
        /// </summary>
        long SubuserId;
        string SubuserUsername;

        #region 用户余额更新通知

        /// <summary>
        /// 更新96速渲包数据显示
        /// </summary>
        private void UpdateRender96TimeDisplay()
        {
            // Exceptions are only logged here, so a failure while reading the user or writing the
            // text leaves the previous display. With no current user the text is also left
            // unchanged.
            try
            {
                var currentUser = GARLEZO.Renders.Services.Extends.IRenderAppEx.GetApp(Application.Current)?.CurrentUser;
                if (currentUser != null)
                {
                    // 转换为小时并格式化显示
                    double render96TimeVal;
                    // A positive render96time wins; otherwise render96timetotal is used, clamped
                    // so the display never goes below zero. Example: render96time 0 and
                    // render96timetotal -30 gives 0, shown as 0.00H. render96time 7200 gives 2.00H
                    // whatever the total is.
                    if (currentUser.render96time > 0)
                    {
                        render96TimeVal = currentUser.render96time;
                    }
                    else
                    {
                        render96TimeVal = Math.Max(0, currentUser.render96timetotal);
                    }
                    // Both fields hold seconds, so dividing by 3600.0 gives hours, and F2 rounds
                    // to two places. Example: 5400 s becomes 1.5 and is shown as 1.50H; 100 s
                    // becomes 0.0277… and is shown as 0.03H.
                    double hours = render96TimeVal / 3600.0;
                    txtRender96Time.Text = $"{hours:F2}H";
                }
            }
            catch (Exception ex)
            {
                ex.LogEx("更新96速渲包显示失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 处理WebSocket推送的96速渲包余额更新通知
        /// </summary>
        private void NotifyController_Render96TimeChanged(object sender, long newRender96Time)
        {
            // 更新本地用户信息中的96速渲包时长
            var app = GARLEZO.Renders.Services.Extends.IRenderAppEx.GetApp(Application.Current);
            if (app?.CurrentUser != null)
            {
                var currentUser = app.CurrentUser;
                // Both fields are set to the pushed value so UpdateRender96TimeDisplay shows it
                // through either branch. A positive value is taken from render96time, and zero
                // reaches the clamped fallback and shows as 0.00H.
                currentUser.render96time = newRender96Time;
                currentUser.render96timetotal = newRender96Time;

                Debug.LogLineEx = $"【96速渲包】余额更新通知|用户:{currentUser.Id}, 剩余时间:{newRender96Time}秒";

                // The handler runs on whatever thread raised the event, so the TextBlock update is
                // marshalled to the UI thread. Dispatcher.Invoke is synchronous and returns only
                // after the display has been updated.
                this.Dispatcher.Invoke(() =>
                {
                    UpdateRender96TimeDisplay();
                });
            }
        }

        /// <summary>
        /// 加载96速渲包信息
        /// </summary>
        private void LoadRender96PackInfo()
        {
            UpdateRender96TimeDisplay();
        }

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public TaskListUC()
        {
            InitializeComponent();
            // WPF can raise Loaded and Unloaded several times over a control's life. For that
            // reason the notification subscriptions are added in TaskListUC_Loaded and removed in
            // TaskListUC_Unloaded rather than here.
            this.Loaded += TaskListUC_Loaded;
            this.Unloaded += TaskListUC_Unloaded;

            // 初始化任务列表筛选和刷新
            DownloadZipService.DownloadSetZippingChanged += DownloadSetZippingChanged;
            // These two service events are subscribed once per instance, here in the constructor
            // rather than in Loaded. Both handlers look up a row in ListVM by task id on the UI
            // thread.
            DownloadMgr.ExtractingStatusChanged += ExtractingStatusChanged;

            // Registers a 10 second refresh block for each view key under TaskListViewName, with
            // TaskListHideLoading as the callback handed to the helper. Before building a request,
            // RefreshTaskList asks ListViewRefreshEx.CanRefresh with the key of the view currently
            // chosen in com.
            ListViewRefreshEx.InitRefreshTimeBlock(new Dictionary<string, TimeSpan> { 
                { TaskListViewType_My, TimeSpan.FromSeconds(10) },
                { TaskListViewType_SubUser, TimeSpan.FromSeconds(10) }
            }, TaskListHideLoading, TaskListViewName);
        }

        /// <summary>
        /// The long argument is a task id. Only the first row with that id gets a Status change
        /// notification, so bindings that derive the status display re-read it. No field of the row
        /// is changed here.
        /// </summary>
        private void DownloadSetZippingChanged(object sender, long e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (ListVM != null && ListVM.Count > 0)
                {
                    foreach (var vm in ListVM)
                    {
                        if (vm.Id == e)
                        {
                            vm.RefreshProperty("Status");
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Copies IsExtracting onto the first row with the event's TaskId and then raises Status so
        /// the status display is re-evaluated. OpenTaskDir reads IsExtracting and refuses to open
        /// the folder while it is true.
        /// </summary>
        private void ExtractingStatusChanged(object sender, ExtractingStatusChangedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (ListVM != null && ListVM.Count > 0)
                {
                    foreach (var vm in ListVM)
                    {
                        if (vm.Id == e.TaskId)
                        {
                            vm.IsExtracting = e.IsExtracting;
                            vm.RefreshProperty("Status");
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 页面卸载时取消事件订阅，防止内存泄漏
        /// </summary>
        private void TaskListUC_Unloaded(object sender, RoutedEventArgs e)
        {
            // 取消新任务创建事件订阅
            CreateTaskService.NewTaskCreated -= NewTaskCreated;
            // Mirrors the subscriptions made in TaskListUC_Loaded, handler for handler. Without
            // these removals the static events would keep calling into this control after it
            // leaves the visual tree. Any subscription added in Loaded needs a matching removal
            // here.
            NotifyController.TaskStatusChanged -= NotifyController_TaskStatusChanged;
            NotifyController.TaskInfoChanged -= NotifyController_TaskInfoChanged;
            NotifyController.TaskLightJobChanged -= NotifyController_TaskLightJobChanged;
            NotifyController.TaskStopped -= NotifyController_TaskStopped;
            NotifyController.TaskSwitchModelChanged -= NotifyController_TaskSwitchModelChanged;
            CreateTaskService.TaskZippedProcessChanged -= TaskZippedProcessChanged;
            // 取消96速渲包余额更新通知订阅
            GARLEZO.Client.Services.WebSockets.NotifyController.Render96TimeChanged -= NotifyController_Render96TimeChanged;
        }

        /// <summary>
        /// 页面加载完成后的初始化
        /// </summary>
        private void TaskListUC_Loaded(object sender, RoutedEventArgs e)
        {
            ftsTimeBlock.InitRefresh(pageSelector.ResetFirstPage);
            // Removing before adding keeps exactly one subscription when Loaded fires again for
            // the same instance. Removing a handler that is not attached does nothing.
            dvtMain.ItemMouseEvent -= DvtMain_ItemMouseEvent;
            dvtMain.ItemMouseEvent += DvtMain_ItemMouseEvent;

            ////加载本地配置到列表列状态
            ListViewColumnDef.DataTableLoadColumnStatus(dvtMain);

            var currentUser = GARLEZO.Renders.Services.Extends.IRenderAppEx.GetApp(Application.Current)?.CurrentUser;
            {
                _showSendToMail = true;
                btnSendMail.Visibility = System.Windows.Visibility.Visible;
                rSendMail.Visibility = System.Windows.Visibility.Visible;
            }
            // Shows the 96 pack balance from the cached user right away. Later changes arrive
            // through Render96TimeChanged, which is subscribed further down.
            LoadRender96PackInfo();
            if (currentUser != null && currentUser.Properties != null)
            {
                // Runs only when the user has a Properties dictionary. A set __ShowAiExtend key
                // pre-checks AiExtendCheck, and in this branch the stop-download button and its
                // rStopDownload element become visible.
                if (IRenderAppEx.GetApp(Application.Current).CurrentUser.GetPropKeyStatus("__ShowAiExtend"))
                {
                    AiExtendCheck.IsChecked = true;
                }
                btnStopDownload.Visibility = System.Windows.Visibility.Visible;
                rStopDownload.Visibility = System.Windows.Visibility.Visible;
            }
            //连接新任务创建通知
            CreateTaskService.NewTaskCreated += NewTaskCreated;
            //连接任务状态改变通知
            NotifyController.TaskStatusChanged += NotifyController_TaskStatusChanged;
            // Every subscription from here down must keep its pair in TaskListUC_Unloaded. Status,
            // info, stop and switch-model notifications go through TaskInfoChangeFromId, which
            // finds the row and may refetch it. The light-job notification only edits the row.
            NotifyController.TaskInfoChanged += NotifyController_TaskInfoChanged;
            NotifyController.TaskLightJobChanged += NotifyController_TaskLightJobChanged;
            NotifyController.TaskStopped += NotifyController_TaskStopped;
            NotifyController.TaskSwitchModelChanged += NotifyController_TaskSwitchModelChanged;
            CreateTaskService.TaskZippedProcessChanged += TaskZippedProcessChanged;

            // 订阅96速渲包余额更新通知
            GARLEZO.Client.Services.WebSockets.NotifyController.Render96TimeChanged += NotifyController_Render96TimeChanged;

            ////任务列表权限可见性
            if (IRenderAppEx.GetApp(Application.Current).CurrentUser.Type == UserType.Primary)
            {
                // Only primary accounts see com, whose index 1 switches RefreshTaskList to
                // GetSubuserAllTaskListItem. Sub-users instead lose batch delete and the 96 pack
                // entry. Any other user type keeps the visibility it already has.
                com.Visibility = System.Windows.Visibility.Visible;
            }
            else if (IRenderAppEx.GetApp(Application.Current).CurrentUser.Type == UserType.Subuser)
            {
                btnBDel.Visibility = System.Windows.Visibility.Collapsed;
                Pack96.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Uses the defaults, must true and isOnline false, so this first request is built with
            // item.AutoHistory rather than a null DataCenter.
            RefreshTaskList();
        }

        /// <summary>
        /// Only the ZipEventArgs subtype carries the id list, so other ZipEventArgsBasic instances
        /// are ignored. Unlike the id lookups elsewhere, every row whose id is in TaskIdList is
        /// updated, not just the first. Completed resets the progress to 0; otherwise ProcessValue
        /// is copied as is.
        /// </summary>
        private void TaskZippedProcessChanged(object sender, Renders.Models.Tasks.ZipEventArgsBasic e)
        {
            ZipEventArgs ze = e as ZipEventArgs;
            if (ze != null && ze.TaskIdList != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    foreach (var vm in ListVM)
                    {
                        if (ze.TaskIdList.Contains(vm.Id))
                        {
                            if (ze.Completed)
                            {
                                vm.ZippedProcessChanged = 0;
                            }
                            else
                            {
                                vm.ZippedProcessChanged = ze.ProcessValue;
                            }
                        }
                    }
                });
            }
        }


        #region 批量操作

        private void btnAllDownload_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ListVM)
            {
                if (item.IsSelected == false)
                {
                    continue;
                }
                ToDownload(item, false, false, true);
            }
        }
        #endregion

        /// <summary>
        /// The sender is the row's TaskVM, not a control. Both gestures first make the clicked row
        /// the only selected one. A left double click then opens the task folder, and a single
        /// right click opens a context menu built for that row at that moment.
        /// </summary>
        private void DvtMain_ItemMouseEvent(object sender, MouseButtonEventArgs e)
        {
            TaskVM vm = sender as TaskVM;
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                foreach (var item in ListVM)
                {
                    item.IsSelected = (item == vm);
                }
                OpenTaskDir(vm);
            }
            else if (e.RightButton == MouseButtonState.Pressed && e.ClickCount == 1)
            {
                foreach (var item in ListVM)
                {
                    item.IsSelected = (item == vm);
                }
                ContextMenu contextMenu = CreateContextMenu(vm);
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// A mode change recomputes SMoney with CalcMoney so the price text follows the new mode.
        /// Example: switching to mode 7 turns the text into the fixed free text unless the row is
        /// refunded. Incoming flags are merged, and the trailing true refetches the task.
        /// </summary>
        private void NotifyController_TaskSwitchModelChanged(object sender, TaskSwitchModel e)
        {
            TaskInfoChangeFromId(e.ID, (vm) =>
            {
                vm.Mode = e.Mode;
                vm.MachineLimit = e.MachineLimit;
                vm.SMoney = CalcMoney(vm.Mode, vm.freemode, vm.Gross, vm.Refunded);

                if (vm.Flags == null)
                {
                    vm.Flags = new List<string>();
                }
                // Flags are appended in place, which does not raise a change by itself, so Flags
                // is refreshed only when something was added. Example: row [a] with incoming [a,
                // b] becomes [a, b] with one refresh. Incoming [a] or an empty list changes
                // nothing.
                if (e.Flags != null && e.Flags.Count > 0)
                {
                    bool added = false;
                    foreach (var item in e.Flags)
                    {
                        if (!vm.Flags.Contains(item))
                        {
                            vm.Flags.Add(item);
                            added = true;
                        }
                    }
                    if (added)
                    {
                        vm.RefreshProperty(nameof(vm.Flags));
                    }
                }
            }, true);
        }

        /// <summary>
        /// Copies the forced-stop value onto the row, then refetches the task because refreshThis
        /// is true, so GetTask_Complated can replace the rest of its fields.
        /// </summary>
        private void NotifyController_TaskStopped(object sender, UserForceStopModel e)
        {
            TaskInfoChangeFromId(e.ID, (vm) =>
            {
                vm.UserStopValue = e.UserForceStop;
            }, true);
        }
        #region 克隆任务
        /// <summary>
        /// Builds a ToCloneTaskInfoModel from the row and its Properties and opens CloneTaskWnd
        /// modally. The map turns known renderer keys into display names, and the empty key becomes
        /// the fixed unknown text.
        /// </summary>
        private void CloneTaskBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TaskVM currentModel = (sender as Button).DataContext as TaskVM;
            Dictionary<string, string> map = new Dictionary<string, string>() {
                {
                    "vray","VRay"
                },
                {
                    "corona","Corona"
                },
                {
                    "fstorm","FStorm Render"
                },
                {
                    "","unkown"
                }
            };
            bool isCompsitePsd = false;
            bool no_frames = false;
            int psdbit = 8;
            // PSD options are read only when use_compsitePSD is exactly "true". Example: "true",
            // use_PSD_bit "16" and no no_frames key give CompsitePsd true, PsdBit 16, NoFrames
            // false. use_compsitePSD "false" skips both lookups and keeps 8 and false. Any bit
            // value other than "16" stays at 8.
            if (currentModel.Properties.TryGetValue("use_compsitePSD", out var psd))
            {
                if (psd == "true")
                {
                    isCompsitePsd = true;
                    currentModel.Properties.TryGetValue("use_PSD_bit", out var bit);
                    if (bit == "16")
                    {
                        psdbit = 16;
                    }
                    currentModel.Properties.TryGetValue("no_frames", out var noFrames);
                    if (noFrames == "true")
                    {
                        no_frames = true;
                    }
                }
            }

            // Plugins is keyed by renderer name. A renderer without an entry sends an empty
            // version.
            string renderVersion = currentModel.Plugins.ContainsKey(currentModel.RenderName) ? currentModel.Plugins[currentModel.RenderName] : "";
            // 通过打开的方式传值
            var win = new CloneTaskWnd();
            // TryGetValue leaves Radiu null when the key is missing, and that null is passed
            // through to the clone model.
            currentModel.Properties.TryGetValue("aochannel_radiu", out var Radiu);

            // Several properties are read with an indexer, so a task missing delete_other_channel,
            // the channel flags or __clonetaskcameras throws here. The clone button is shown only
            // when __clonetaskcameras exists, through CanCloneTask. A renderer name outside the map
            // is passed on as given.
            win.TaskModel = new ToCloneTaskInfoModel()
            {
                TaskName = currentModel.TaskName,
                Id = currentModel.Id,
                SoftVersion = currentModel.SoftVersion.ToString(),
                RenderHeight = int.Parse(currentModel.RenderHeight),
                RenderWidth = int.Parse(currentModel.RenderWidth),
                RenderName = map.TryGetValue(currentModel.RenderName, out var rName) ? rName : currentModel.RenderName,
                DataCenter = currentModel.DataCenter,
                RenderVersion = renderVersion,
                CompsitePsd = isCompsitePsd,
                PsdBit = psdbit,
                NoFrames = no_frames,
                CreateTime = currentModel.CreateTime.GetDateTime(),
                DeleteOtherChannel = currentModel.Properties["delete_other_channel"] == "true",
                ColorChannel = currentModel.Properties["colorchannel_enable"] == "true",
                AoChannel = currentModel.Properties["aochannel_enable"] == "true",
                MtlChannel = currentModel.Properties["mtlchannel_enable"] == "true",
                Radiu = Radiu,
                ModeName = new ModelShowTextConverter().Convert(currentModel),
                CameraList = JsonConvert.DeserializeObject<List<Renders.Models.Tasks.CloneTaskCameraModel>>(currentModel.Properties["__clonetaskcameras"])

            };

            // Only corona and fstorm copy the pass, time and noise limits. These are read with the
            // indexer, so each key must exist. vray and any other renderer leave the three limits
            // unset on TaskModel.
            switch (currentModel.RenderName)
            {
                case "vray":
                    break;
                case "corona":
                case "fstorm":
                    win.TaskModel.PassLimit = currentModel.Properties["_pass_limit"];
                    win.TaskModel.TimeLimit = currentModel.Properties["_time_limit"];
                    win.TaskModel.NoiseLimit = currentModel.Properties["_noise_level_limit"];
                    break;
                default:
                    break;
            }

            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }
        #endregion

        #region 状态提示

        #region 弹出提示

        /// <summary>
        /// Explains queue or re-render states when the status text is clicked. The checks run in
        /// order; the first match shows its dialog, sets Handled and returns. If none matches, the
        /// event is left unhandled.
        /// </summary>
        private void Status_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBlock;
            TaskVM vm = tb?.DataContext as TaskVM;
            if (vm != null)
            {
                // The two status-1 checks are kept separate so the speed re-render label wins. A
                // row with that label and a positive changepoolsource gets only the re-render
                // explanation.
                if (vm.Status == 1)
                {
                    if (vm.Labels?.Contains("task_speed_re_render") ?? false)
                    {
                        string txt = $"该状态表示系统识别到渲染错误，已由人工排障并启用加倍线程算力重渲，最低2倍，最高10倍。\n\n该任务将免去所有渲染费用。\n\n如果无法预览，说明任务在加载或排队中，请等待一段儿时间再试。\n\n如有其它疑问请点击左下角微信客服询问人工。";
                        MsgBoxEx.ShowMsg(this, txt, "倍速重渲中");
                        e.Handled = true;
                        return;
                    }
                }
                if (vm.Status == 1)
                {
                    if (vm.changepoolsource > 0)
                    {
                        string txt = $"该状态表示系统识别到内存不足，更换更大内存（128G）设备重新渲染。\n\n切换前时长不计费，重渲重新计时计费，升级内存不产生额外费用。\n\n如果无法预览，说明任务在加载或排队中，请等待一段儿时间再试。\n\n如有其它疑问请点击左下角微信客服询问人工。";
                        MsgBoxEx.ShowMsg(this, txt, "升内存重渲中");
                        e.Handled = true;
                        return;
                    }
                }

                // Speed is compared by equality with the transfer service's waiting texts. Only
                // rows whose Speed holds exactly that constant string are explained as queued for
                // upload or download.
                if (vm.Speed == TransferProcessService.ConstUploadWaitingText)
                {
                    string title = LanguageS.GetConstText("TaskList.QueueExplainUploadTitle");
                    string text = LanguageS.GetConstText("TaskList.QueueExplainUpload");
                    MsgBoxEx.ShowMsg(this, text, title);
                    e.Handled = true;
                    return;
                }

                if (vm.Speed == TransferProcessService.ConstDownloadWaitingText)
                {
                    string title = LanguageS.GetConstText("TaskList.QueueExplainDownloadTitle");
                    string text = LanguageS.GetConstText("TaskList.QueueExplainDownload");
                    MsgBoxEx.ShowMsg(this, text, title);
                    e.Handled = true;
                    return;
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Collects the ids of selected rows and hands them to TransferProcessService.AddStopTaskId
        /// in one call. With nothing selected, an empty list is passed.
        /// </summary>
        private void btnStopDownload_Click(object sender, EventArgs e)
        {
            List<long> taskIds = new List<long>();
            foreach (var item in ListVM)
            {
                if (item.IsSelected == false)
                {
                    continue;
                }
                taskIds.Add(item.Id);
            }
            DoStopDownload(taskIds);
        }

        private void btnMiniStart_Click(object sender, EventArgs e)
        {
            List<TaskVM> vms = new List<TaskVM>();
            foreach (var item in ListVM)
            {
                if (item.IsSelected == false)
                {
                    continue;
                }
                vms.Add(item);
            }
            if (vms.Count == 0) return;
            // Every selected row is resumed, but only the last gets totip true. A batch therefore
            // shows a single success message and triggers one delayed list refresh from
            // ResumeTaskItem_Complated. Example: three rows start with false, false, true.
            for (int i = 0; i < vms.Count - 1; i++)
            {
                StartMiniRun(vms[i], false);
            }
            StartMiniRun(vms[vms.Count - 1], true);
        }

        /// <summary>
        /// Shows the purchase window only when the settings call succeeded, returned data, and
        /// 96.render.time.can.buy reads true; false is the default when the key is absent. Every
        /// other outcome, including an exception, shows the same activity-ended message.
        /// </summary>
        private async void Pack96_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var apiItem = new GetRender96SettingItem();
                var result = await apiItem.StartAsync();

                if (result != null && result.IsSuccess() == true && result.Data != null && GetRender96SettingItem.GetSettingBool(result.Data, "96.render.time.can.buy", false) == true)
                {
                    var buyWindow = new GARLEZO.Client.Views.Wnds.Render96PackWnd
                    {
                        Owner = Window.GetWindow(this)
                    };
                    buyWindow.ShowDialog();
                }
                else
                {
                    MsgBoxEx.ShowMsg(this, "本次活动已结束，暂不支持购买操作，后续活动开放将第一时间同步，敬请期待！");
                }
            }
            catch (Exception ex)
            {
                LogS.Error("Pack96_Click", "获取96速渲包设置失败", ex.Message);
                MsgBoxEx.ShowMsg(this, "本次活动已结束，暂不支持购买操作，后续活动开放将第一时间同步，敬请期待！");
                return;
            }
        }

        /// <summary>
        /// Only LightStatus changes, and refreshThis stays false, so this notification never
        /// triggers a task refetch.
        /// </summary>
        private void NotifyController_TaskLightJobChanged(object sender, TaskLightJobInfoModel e)
        {
            TaskInfoChangeFromId(e.ID, (vm) =>
            {
                vm.LightStatus = e.LightJobStatus;
            });
        }

        #region 实时信息

        /// <summary>
        /// Runs callback on the first ListVM row with the given id, on the UI thread. It runs
        /// directly when already on that thread, otherwise through the synchronous
        /// Dispatcher.Invoke, so the row edit finishes before any refetch starts. A missing row is
        /// skipped silently.
        /// </summary>
        private void TaskInfoChangeFromId(long id, Action<TaskVM> callback, bool refreshThis = false)
        {
            if (Thread.CurrentThread == this.Dispatcher.Thread)
            {
                foreach (TaskVM vm in ListVM)
                {
                    if (vm.Id == id)
                    {
                        callback.Invoke(vm);
                        break;
                    }
                }
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    foreach (TaskVM vm in ListVM)
                    {
                        if (vm.Id == id)
                        {
                            callback.Invoke(vm);
                            return;
                        }
                    }
                });
            }
            // The refetch does not depend on finding a row. With refreshThis true, a single-task
            // GetSimpleTaskListItem is sent even for a task not on the current page, and
            // GetTask_Complated matches the result back to ListVM by id. Web exceptions are
            // ignored, and the Errored handler is empty.
            if (refreshThis)
            {
                GetSimpleTaskListItem item = new GetSimpleTaskListItem();
                item.SendData = new List<long>() { id };
                item.IsGnoreWebException = true;
                item.Errored += (ss, ee) =>
                {
                };
                item.Complated += GetTask_Complated;
                item.Start();
            }
        }

        /// <summary>
        /// RenderingCount and JobId always follow the event. StartTime is written only while it is
        /// 0, so the first reported start time is kept even if later events carry another one, and
        /// its change is raised explicitly.
        /// </summary>
        private void NotifyController_TaskInfoChanged(object sender, TaskRenderingInfoModel e)
        {
            TaskInfoChangeFromId(e.ID, (vm) =>
            {
                vm.RenderingCount = e.RenderingChunks;
                vm.JobId = e.JobId;
                if (vm.StartTime == 0)
                {
                    vm.StartTime = e.StartTime;
                    vm.RefreshProperty(nameof(vm.StartTime));
                }
            });

        }

        private void NotifyController_TaskStatusChanged(object sender, NotifyTaskStatusModel e)
        {
            // Status is always copied. JobId is copied only when the event carries one, so an
            // event without a job id keeps the known one. Only statuses 1, 2, 3 and 4 request a
            // refetch; any other status, such as 0 or 5, is applied locally only.
            TaskInfoChangeFromId(e.ID, (vm) =>
            {
                vm.Status = e.Status;
                // 只有当JobId不为空时才更新
                if (!string.IsNullOrEmpty(e.JobId))
                {
                    vm.JobId = e.JobId;
                }

                // 仅当传递了渲染ZIP文件且当前为空时才更新（防止验证通知覆盖真实结果）
                if (!string.IsNullOrEmpty(e.renderzipfile) && string.IsNullOrEmpty(vm.renderzipfile))
                {
                    vm.renderzipfile = e.renderzipfile;
                    vm.ZipFileSize = e.renderzipfilesize;
                }

            }, e.Status == 1 || e.Status == 2 || e.Status == 4 || e.Status == 3);
        }
        #endregion

        /// <summary>
        /// 双击
        /// </summary>
        private void ListViewItemDoubleClick(ListView lv, ListViewItem lvi)
        {
            // Same action as the double-click branch of DvtMain_ItemMouseEvent, but it leaves the
            // row selection as it is.
            TaskVM vm = lvi.DataContext as TaskVM;
            OpenTaskDir(vm);
        }

        /// <summary>
        /// 创建右键菜单
        /// </summary>
        private ContextMenu CreateContextMenu(TaskVM vm)
        {
            // Built fresh for each opening, so every enabled state reflects the row at that
            // moment. Sample start needs IsMini and status 2, stop download needs an active
            // transfer with the Download flag, and the slow re-download needs status 2. Preview,
            // stop and delete are decided by converters fed with the row's values, and details is
            // always enabled.
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.AddItemLanguage("TaskList.LV_OpenDirTip", openDirMI_Click, vm).AddItem("核样启渲", startupItemMI_Click
                , vm, isEnabled: vm.IsMini && vm.Status == 2)
                .AddItemLanguage("TaskList.LV_DownloadTip", DownMI_Click, vm);
            contextMenu.AddItem("终止下载", stopDownloadMI_Click, vm, isEnabled: vm.IsTransferingItem && vm.TransferType.HasFlag(TransferType.Download));
            contextMenu.AddItemLanguage("TaskList.LV_DownloadTip2", ShowFilesTouched, vm, "适用于下载成图质量异常时的纠错重下，速度较慢且可能伴随电脑卡顿，请慎重使用！", vm.Status == 2, null, "")
                .AddItemLanguage("TaskList.LV_PreviewTip", PreviewMI_Click, vm, isEnabled: ConverterEx.ToConvert<bool, Status2PreviewImageBtnEnabledConverter>(new object[] { vm.Status, vm.RenderingCount, vm.IsCanDownloaded, vm.UserStopValue, vm.IsMini }))
                .AddItemLanguage("TaskList.LV_StopTip", StopTaskMI_Click, vm, isEnabled: ConverterEx.ToConvert<bool, StatusIsRenderingConverter>(vm.Status))
                .AddItemLanguage("TaskList.LV_DelTip", DeleteMI_Click, vm, isEnabled: ConverterEx.ToConvert<bool, DelBtnStatusConverter>(vm))
                .AddItemLanguage("TaskList.LV_DetailTip", DetailMI_Click, vm);
            // The zip item is added only for statuses 1 to 4 and enabled only when renderzipfile
            // is set. Example: status 2 with an empty renderzipfile shows a disabled item; status
            // 5 adds no item.
            if (vm.Status > 0 && vm.Status < 5)
            {
                contextMenu.AddItemLanguage("DownloadZip.Title", DownloadZipMI_Click, vm, isEnabled: !string.IsNullOrEmpty(vm.renderzipfile));
            }
            // Priority change is offered only for mode 7 tasks in statuses 5, 6 or 7, and only to
            // primary or company accounts. Sub-users never see it.
            if (vm.Mode == 7 && vm.Status >= 5 && vm.Status <= 7)
            {
                var userType = IRenderAppEx.GetApp(Application.Current).CurrentUser.Type;
                if (userType == UserType.Primary || userType == UserType.Company)
                {
                    contextMenu.AddItemLanguage("TaskList.LV_ChangeTaskPriority", ChangeTaskPriority_Click, vm);
                }
            }

            if (_showSendToMail)
            {
                contextMenu.AddItemLanguage("TaskList.LV_ToSendMail", ToSendMail_Click, vm);
            }

            return contextMenu;
        }

        /// <summary>
        /// 展示无法发送邮箱业务说明
        /// </summary>
        private void ShowNotMail()
        {
            // Builds the explanation as rich text segments; those given the colour #F00 are drawn
            // in red. Points 1 to 3 are the same for every account.
            List<ContentExModel> lists = new List<ContentExModel>() {
                        new ContentExModel("\n存在无效操作，部分邮件无法发送，请注意以下信息:\n\n1、1个任务发送1个邮件且"){FontSize=13 },
                        new ContentExModel("只能发送1次", "#F00"){FontSize=13 },
                        new ContentExModel("，再次操作无效;\n2、同一任务渲染完成前重复操作可修改邮箱地址，"){FontSize=13 },
                        new ContentExModel("渲染完成后不可修改", "#F00"){FontSize=13 },
                        new ContentExModel(";\n3、任务状态为错误或超过"){FontSize=13 },
                        new ContentExModel("14天", "#F00"){FontSize=13 },
                        new ContentExModel("均无法发送邮件。"){FontSize=13 } };
            // A fourth point depends on the account type. Primary accounts read that their own
            // arrears, sub-accounts included, block mail; sub-users read that the main account's
            // arrears do. Other account types get only the first three points.
            var currentUser = IRenderAppEx.GetApp(Application.Current).CurrentUser;
            if (currentUser.Type == UserType.Primary)
            {
                lists.Add(new ContentExModel("\n4、账号欠费，无法发送邮件。[包括子账号]") { FontSize = 13 });
            }
            else if (currentUser.Type == UserType.Subuser)
            {
                lists.Add(new ContentExModel("\n4、主账号欠费，无法发送邮件。") { FontSize = 13 });
            }

            MsgBoxEx.ShowMsg(this, "", null, null, 0, null, lists, (box) =>
            {
                box.CustomMargin = new Thickness(40, 40, 40, 30);
            });
        }

        /// <summary>
        /// 发送EMail
        /// </summary>
        private void ToSendMail_Click(object sender, RoutedEventArgs e)
        {
            // Mails one task's output. Tasks older than 14 days or in status 4 get the explanation
            // instead of the window. The window receives a one-id list and the download output
            // template.
            var menuitem = sender as FrameworkElement;
            CheckMeLine(sender);
            var vm = menuitem.DataContext as TaskVM;
            // Age is measured from CreateTime to now. Example: a task created 14 days and 1 hour
            // ago is rejected; one created 13 days ago passes if its status is not 4.
            if ((DateTime.Now - vm.CreateTime.GetDateTime()) > TimeSpan.FromDays(14) || vm.Status==4)
            {
                ShowNotMail();
                return;
            }
            var w = new ToSendMailWnd();
            w.TaskIds = new List<long>()
                {
                    vm.Id
                };
            w.OutputFormat = PictureOptional.Current.NormalOptional.DownloadOutputTemplate;
            w.Owner = Window.GetWindow(this);
            bool? r = w.ShowDialog();
            if (r.GetValueOrDefault())
            {
                // The window may shrink TaskIds. The row is labelled for mail only when the single
                // id is still there; an emptied list shows the explanation instead.
                if (w.TaskIds.Count == 1)
                {
                    MsgBoxEx.ShowMsg(this, "渲染完成后将发送至此邮箱，\n如未收到邮件请联系客服或使用客户端下载");
                    vm.IsLabel_ToMail = true;
                }
                else
                {
                    ShowNotMail();
                    return;
                }
            };
        }

        /// <summary>
        /// 批量发送EMail
        /// </summary>
        private void btnSendMail_Click(object sender, RoutedEventArgs e)
        {
            var ids = new List<long>();
            int selectedCount = 0;
            foreach (var item in ListVM)
            {
                if (item.IsSelected == true)
                {
                    selectedCount++;
                }
                // Stale or status-4 rows are filtered out, but selectedCount still counts every selected
                // row. A confirmation appears only when none were dropped by this filter or by the
                // window.
                if (!((DateTime.Now - item.CreateTime.GetDateTime()) > TimeSpan.FromDays(14)) && item.Status != 4)
                {
                    if (item.IsSelected == true)
                    {
                        ids.Add(item.Id);
                    }
                }
            }
            // No selected row passed the age and status filter, so only the explanation is shown
            // and the window never opens.
            if (ids.Count == 0)
            {
                ShowNotMail();
                return;
            }
            var w = new ToSendMailWnd();
            w.TaskIds = ids;
            w.OutputFormat = PictureOptional.Current.NormalOptional.DownloadOutputTemplate;
            w.Owner = Window.GetWindow(this);
            bool? r = w.ShowDialog();
            if (r.GetValueOrDefault())
            {
                // Example: 5 rows are selected and one is older than 14 days, so ids holds 4. If
                // the window keeps all 4, 4 is not 5, so the explanation is shown even though the
                // 4 are sent.
                if (w.TaskIds.Count > 0 && selectedCount == w.TaskIds.Count)
                {
                    MsgBoxEx.ShowMsg(this, "渲染完成后将发送至此邮箱，\n如未收到邮件请联系客服或使用客户端下载");
                }
                else
                {
                    ShowNotMail();
                }
                // Every row whose id the window kept is labelled for mail, even when the
                // explanation was shown above.
                foreach (var item in ListVM)
                {
                    if (w.TaskIds.Contains(item.Id))
                    {
                        item.IsLabel_ToMail = true;
                    }
                }
            };
        }

        /// <summary>
        /// 修改优先级
        /// </summary>
        private void ChangeTaskPriority_Click(object sender, RoutedEventArgs e)
        {
            // The row's TaskVM object itself is assigned to CurrentVM.
            var menuitem = sender as FrameworkElement;
            CheckMeLine(sender);
            var vm = menuitem.DataContext as TaskVM;
            ChangePriorityWnd win = new ChangePriorityWnd();
            win.CurrentVM = vm;
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }

        /// <summary>
        /// 列表视图的项目右键菜单正要弹出
        /// </summary>
        private void ListViewItemContextMenuOpenning(ListView lv, ListViewItem lvi)
        {
            // Replaces the item's menu on every opening so its enabled states match the row as it
            // is then.
            lvi.ContextMenu = CreateContextMenu(lvi.DataContext as TaskVM);
        }

        /// <summary>
        /// 收图
        /// </summary>
        /// <returns></returns>
        private void DownloadZipMI_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order, and each failure stops the download: first the account's
            // CanDownloadZip flag, then company ownership, then data center availability.
            if (IRenderAppEx.GetApp(Application.Current).CurrentUser.CanDownloadZip == false)
            {
                var win = new GARLEZO.Client.Views.Wnds.DownloadZipDisabledShowDlg();
                win.ShowDialog();
                return;
            }

            var vm = (sender as MenuItem).DataContext as TaskVM;

            var cApp = IRenderAppEx.GetApp(Application.Current);
            var cUser = cApp?.CurrentUser;
            // A task with CompanyId 0 passes; otherwise it must match the user's companyid.
            // CheckTaskCanDownload and PreviewMI_Click apply the same rule.
            if (cUser != null && vm.CompanyId != 0 && vm.CompanyId != cUser.companyid)
            {
                MsgBoxEx.ShowMsg(this, "该任务不属于当前公司，无法下载");
                return;
            }

            if (ApiBasicItemChooseIpEx.CanDataCenter(vm.DataCenter) == false)
            {
                MsgBoxEx.ShowNotify(this, LanguageS.GetConstText("DownloadDataCenterDisabledErrorTitle"), Basic.Services.Languages.LanguageS.GetConstText("DownloadZipDataCenterDisabledError"), GARLEZO.Basic.Models.ShowMsg.BoxCategory.Warning, uniqueId: "download zip datacenter disabled");
                return;
            }
            // The owner id is passed as text only when the task belongs to another account.
            // Example: owner 42 viewed by user 7 sends "42"; the user's own task sends null.
            long currentId = IRenderAppEx.GetApp(Application.Current).CurrentUser.Id;
            string currentUid = null;
            if (vm.Owner != currentId)
            {
                currentUid = vm.Owner.ToString();
            }
            // The flag is true only when __diss_re_transfer exists and equals "true". It is passed
            // last to DownloadZipService.Do.
            var dis = vm.Properties.TryGetValue("__diss_re_transfer", out var dritem) && dritem == "true";
            DownloadZipService.Do(vm.Id, vm.CreateTime, vm.OwnerName, currentId, vm.renderzipfile,
                vm.DataCenter, vm.ZipFileSize, vm.TaskName, vm.Camera, currentUid,
                vm.Server, vm.ShowId, dis);
        }
        private void btnRecharge_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 详情
        /// </summary>
        private void DetailMI_Click(object sender, RoutedEventArgs e)
        {
            // Selects the row, then opens the detail window modally, centred on its owner, with
            // the row's TaskVM as TaskModel.
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;
            var w = new TaskDetail2Wnd
            {
                TaskModel = vm,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            w.Owner = Window.GetWindow(this);
            w.ShowDialog();
        }

        /// <summary>
        /// 取消任务
        /// </summary>
        private void CancelMI_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, the stop request takes one of two routes. The id-only route
            // marks UserStopped on completion without a refetch. The job route sends job id and
            // data center, and on completion sets UserStopValue to 1 and refetches. Both
            // completions add the id to TransferProcessService's stop list.
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;

            var dialog = new TaskStopPromptWnd();
            var r = dialog.ShowDialog();
            if (r == true)
            {
                Debug.LogLineEx = $@"急停：|id:{vm.Id},status:{vm.Status},jobid:{vm.JobId}";

                var isDataCenterPowerOff = ApiBasicItemChooseIpEx.IsDataCenterPowerOff(vm.DataCenter);
                if (isDataCenterPowerOff)
                {
                    LogS.Info("急停：机房停电，走阿里云通道", vm.DataCenter);
                }
                // The id-only route is used for statuses 0, 6, 7 and 8, for a row with no job id,
                // or when the data center is reported as powered off. Example: status 1 with a job
                // id and power on takes the job route; status 1 with an empty JobId takes the
                // id-only route.
                if (vm.Status == 0 || vm.Status == 6 || vm.Status == 7 || vm.Status == 8 || string.IsNullOrEmpty(vm.JobId) || isDataCenterPowerOff)
                {
                    DoStopTaskItem_Ali item = new DoStopTaskItem_Ali();
                    item.SendData = new GARLEZO.Renders.Models.Commons.IdModel() { Id = vm.Id };
                    item.TaskId = vm.Id;
                    item.Errored += (ss, ee) =>
                    {
                        LogS.Error("急停err：", $@"{(ss as DoStopTaskItem_Ali).SendData.Id}{ee.RawData}");
                    };
                    item.Complated += DoStopTaskItem_Ali_Complated;
                    item.Start();
                }
                else
                {
                    DoStopTaskItem item = new DoStopTaskItem();
                    item.TaskId = vm.Id;
                    item.DataCenter = vm.DataCenter;
                    item.Id = vm.Id.ToString();
                    // For IsMini rows the sample job id is sent, the same choice StopTaskMI_Click
                    // makes for its save request.
                    if (vm.IsMini)
                    {
                        item.JobId = vm.SampleJobId;
                    }
                    else
                    {
                        item.JobId = vm.JobId;
                    }

                    item.Errored += (ss, ee) =>
                    {
                        LogS.Error("急停2err：", $@"{(ss as DoStopTaskItem).Id}{ee.RawData}");
                    };
                    item.Complated += DoStopTaskItem_Complated;
                    item.Start();
                }
            }

        }

        private bool TipNoHandleMachine(TaskVM vm, string tip)
        {
            return false;
        }

        /// <summary>
        /// Stops a task while keeping what it has rendered so far. A row with no job id gets a
        /// message that closes after 5000 ms, and mode 6 is refused. Otherwise CanStopToSave
        /// decides between a confirmation and a renderer-specific refusal.
        /// </summary>
        private async void StopTaskMI_Click(object sender, RoutedEventArgs e)
        {
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;
            if (string.IsNullOrEmpty(vm.JobId))
            {
                await MsgBoxEx.ShowMsgWait(this, 5000, "未分配渲染机器");
                return;
            }
            if (vm.Mode == 6)
            {
                MsgBoxEx.ShowMsg(this, "渲鹰960无法中止取图，请等待渲染完成。\n如需终止渲染，请点击弃图急停。");
                return;
            }

            if (vm.CanStopToSave)
            {
                if (TipNoHandleMachine(vm, "开始渲染20分钟内无法中止取图，请使用急停"))
                {
                    return;
                }

                MsgBoxEx.ShowMsg(this, "1、该任务将中止，不可恢复，将输出当前已渲染结果；\n2、渲染和图形保存处理过程将产生费用。", handlers: new List<MsgHandler>{
                    new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"),  ()=>{
                        // The request is created only when the user confirms; Cancel has no
                        // handler. IsMini rows send SampleJobId, and other rows send JobId.
                        StopTaskToSaveItem item = new StopTaskToSaveItem();
                        item.SendData = new HandleJobIdModel() { JobId = vm.IsMini ? vm.SampleJobId : vm.JobId, ID = vm.Id };
                        item.TaskId = vm.Id.ToString();
                        item.UserId = vm.Owner.ToString();
                        item.DataCenter = vm.DataCenter;
                        item.Complated += TaskToSaveItem_Complated;
                        item.Start();

                        Debug.LogLineEx = $@"stop to save userId:{vm.Owner} taskId:|{vm.Id} jobId:{vm.JobId}";
                    }),
                    new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"), null)
                }, important: "注意：保存处理需要一定时长，请耐心等待！");
            }
            else if (vm.RenderName == "vray")
            {
                MsgBoxEx.ShowMsg(this, "VR任务无法中止取图，请等待渲染完成。\n如需终止渲染，请点击弃图急停。");
            }
            else
            {
                MsgBoxEx.ShowMsg(this, "FS任务无法中止取图，请等待渲染完成。\n如需终止渲染，请点击弃图急停。");
            }
        }

        /// <summary>
        /// Only shows the localized completion text; no row is changed here.
        /// </summary>
        private void TaskToSaveItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.StopCompleteToSave"));
        }

        /// <summary>
        /// The API item is cast to ITaskIdItem to read back the TaskId set before Start. The id is
        /// registered with TransferProcessService.AddStopTaskId, and the row is marked UserStopped
        /// without a refetch.
        /// </summary>
        private void DoStopTaskItem_Ali_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, "急停成功");
            var id = (sender as ITaskIdItem).TaskId;
            TransferProcessService.AddStopTaskId(id);
            TaskInfoChangeFromId(id, (vm) => { vm.UserStopped = true; });
        }

        /// <summary>
        /// Unlike the id-only route, this one sets UserStopValue to 1 and passes refreshThis true,
        /// so the row is refetched through GetTask_Complated.
        /// </summary>
        private void DoStopTaskItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.StopComplete"));
            var id = (sender as ITaskIdItem).TaskId;
            TransferProcessService.AddStopTaskId(id);
            TaskInfoChangeFromId(id, (vm) => { vm.UserStopValue = 1; }, true);
        }


        internal void ToDownload(TaskVM vm, bool mustClientDir, bool mustCheckHash, bool notip = false)
        {
            if (!CheckTaskCanDownload(vm, notip))
            {
                return;
            }
            if (vm.FileList == null)
            {
                if (!notip)
                {
                    MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.NotOutputFile"));
                }
                return;
            }

            // Checked per task id, so a repeated click, or an auto-download arriving while a
            // manual one runs, does not queue a second transfer.
            if (TransferItemBase.TaskIdIsDownloadingOrWait(vm.Id))
            {
                if (!notip)
                {
                    MsgBoxEx.ShowMsg(this, "正在下载");
                }
                return;
            }
            if (vm.Status == 9 || vm.Status == 10)
            {
                MsgBoxEx.ShowMsg(this, "请等待完成");
                return;
            }
            DownloadMgr.NewDownload(vm, mustClientDir, false, (dir, filelist) =>
            {
                ToDownloadCallback(vm, dir, filelist);
            }, mustCheckHash, notip, true);
        }

        /// <summary>
        /// Public and static, taking ITaskVM, so it is not tied to this control's rows; its
        /// messages pass 0 where instance methods pass this. Checks run in order, and the first
        /// failure returns false: company ownership, main account balance, own balance, task age,
        /// then data center.
        /// </summary>
        public static bool CheckTaskCanDownload(ITaskVM vm, bool notip)
        {
            var cApp = IRenderAppEx.GetApp(Application.Current);
            var cUser = cApp?.CurrentUser;
            if (cUser != null && vm.CompanyId != 0 && vm.CompanyId != cUser.companyid)
            {
                if (!notip)
                {
                    MsgBoxEx.ShowMsg(0, "该任务不属于当前公司，无法下载");
                }
                return false;
            }

            // In each branch, notip returns false before any message is shown, so callers that
            // pass true get a silent refusal.
            if (IRenderAppEx.BalanceCheck_CompanySubUserCheckMain(Application.Current) == false)
            {
                if (notip)
                {
                    return false;
                }
                MsgBoxEx.ShowMsg(0, LanguageS.GetConstText("BalanceLess0CannotDownloadMain"));
                return false;
            }
            // The test is <= 0, so a balance of exactly zero also blocks the download.
            if (IRenderAppEx.GetApp(Application.Current).GetBlance() <= 0)
            {
                if (notip)
                {
                    return false;
                }
                MsgBoxEx.ShowMsg(0, LanguageS.GetConstText("BalanceLess0CannotDownload"));
                return false;
            }
            // This age check returns false without a message whatever notip is.
            if (DownloadTaskService.CheckTaskCanDownload(vm.CreateTime) == false)
            {
                return false;
            }
            if (ApiBasicItemChooseIpEx.CanDataCenter(vm.DataCenter) == false)
            {
                if (notip)
                {
                    return false;
                }
                MsgBoxEx.ShowNotify(0, LanguageS.GetConstText("DownloadDataCenterDisabledErrorTitle"), Basic.Services.Languages.LanguageS.GetConstText("DownloadFrameDataCenterDisabledError"), GARLEZO.Basic.Models.ShowMsg.BoxCategory.Warning, uniqueId: "download frame datacenter disabled");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records a finished download. It writes the hidden config file listing the downloaded
        /// files with NotInClientOpenned set, creating the folder if needed. Any failure there is
        /// swallowed, so the row still gets its flags below.
        /// </summary>
        private void ToDownloadCallback(TaskVM vm, string dir, List<string> filelist)
        {
            var dowloadedConfigFile = vm.GetDownloadDbConfig(dir);

            try
            {
                {
                    var pdic = new PictureDownloadedConfigModel()
                    {
                        NotInClientOpenned = true,
                        FileList = filelist,
                    };
                    if (Directory.Exists(dir) == false)
                    {
                        Directory.CreateDirectory(dir);
                    }
                    WriteDownloadDbFile(dowloadedConfigFile, pdic);
                }
            }
            catch (Exception)
            {

            }

            {
                // The vm may no longer be in ListVM, for example the temporary TaskVM built for an
                // auto-download or a row from before a reload. The bound row with the same id
                // takes its place so the flags land on what the grid shows. If no such row exists,
                // the given vm is updated.
                if (!ListVM.Contains(vm))
                {
                    var findvm = ListVM.Find((m) => m.Id == vm.Id);
                    if (findvm != null)
                    {
                        vm = findvm;
                    }
                }
                // The server is told only once. IsDownloaded is set right after Start without
                // waiting for the answer, so a second download of the same row sends nothing. Web
                // errors and 404 responses are ignored.
                if (!vm.IsDownloaded)
                {
                    SetTaskDownloadedItem item = new SetTaskDownloadedItem();
                    item.SendData = new List<long>() { vm.Id };
                    item.IsGnoreWebException = true;
                    item.IsGnore404 = true;
                    item.Errored += (ss, ee) =>
                    {
                    };
                    item.Start();
                    vm.IsDownloaded = true;
                }
            }

            // These flags match the config just written: the folder has not yet been opened from
            // the client, and the recorded files are all still present.
            vm.NotOpenDired = true;
            vm.DownloadFileNotChanged = true;
        }

        /// <summary>
        /// Writes the download config as JSON and leaves it hidden. The hidden attribute is cleared
        /// first because File.WriteAllText throws UnauthorizedAccessException when overwriting a
        /// hidden file; the attribute is set again afterwards.
        /// </summary>
        private void WriteDownloadDbFile(string downloadconfigfile, PictureDownloadedConfigModel config)
        {
            if (File.Exists(downloadconfigfile) && File.GetAttributes(downloadconfigfile).HasFlag(System.IO.FileAttributes.Hidden))
            {
                File.SetAttributes(downloadconfigfile, FileAttributes.Normal);
            }
            File.WriteAllText(downloadconfigfile, JsonConvert.SerializeObject(config));
            if (File.GetAttributes(downloadconfigfile).HasFlag(System.IO.FileAttributes.Hidden) == false)
            {
                File.SetAttributes(downloadconfigfile, FileAttributes.Hidden);
            }
        }

        private async void TempSaveImageItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            var saveImgItem = sender as TempSaveImageItem;
            var showId = saveImgItem.ShowId;
            var savePath = saveImgItem.SavePath;
            var server = saveImgItem.Server;
            var taskId = saveImgItem.TaskId;
            var filename = saveImgItem.RenderOutputDir + "001-kx-rendering-save.jpg";
            bool isFinded = false;
            for (int i = 0; i < 6; i++)//等10秒 每10秒请求一次
            {
                Thread.Sleep(10000);
                Debug.LogLineEx = $@"query |{taskId} {filename}";
                var queryItem = new QueryFileInfoItem(filename)
                {
                    DataCenter = saveImgItem.DataCenter
                };
                queryItem.Exception += QueryFileInfoItem_Exception;
                var fileinfo = await queryItem.StartAsync();
                if (fileinfo == null)
                {
                    Debug.LogLineEx = $@"hasnot |{taskId} {filename}";
                }
                else
                {
                    Debug.LogLineEx = $@"query |{taskId} {filename} {JsonConvert.SerializeObject(fileinfo)}";
                    DownloadMgr.CreateDownloadTask(saveImgItem.TaskName, new RenderOutputFileModel() { Name = filename, Size = fileinfo.Data },
                        savePath, taskId, showId, null,
                        saveImgItem.DataCenter,
                        (rx) =>
                        {
                            MsgBoxEx.ShowMsg(this, $@"任务{showId}中途保存失败！");
                        }, server);
                    isFinded = true;
                    break;
                }
            }
            if (!isFinded)
            {
                MsgBoxEx.ShowMsg(this, $@"任务{showId}中途保存超时！");
                // Only a timed-out save drops the task's TempSaveImageMap entry. A found file leaves the entry
                // in place.
                TempSaveImageMap.Remove(saveImgItem.TaskId);
            }
        }

        private void QueryFileInfoItem_Exception(object sender, ApiExceptionArgs e)
        {
            LogS.Error("query ex:" + e.ToString());
        }

        private void DownMI_Click(object sender, RoutedEventArgs e)
        {
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;
            // mustCheckHash is true only when the sender is a MenuItem whose Tag is set. A button
            // or an untagged menu item downloads without the hash check.
            ToDownload(vm, false, sender is MenuItem && (sender as MenuItem).Tag != null);
        }

        private void stopDownloadMI_Click(object sender, RoutedEventArgs e)
        {
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;
            DoStopDownload(new List<long>() { vm.Id });
        }

        /// <summary>
        /// Shared by the row menu and the batch button. Stopping is delegated to
        /// TransferProcessService by task id.
        /// </summary>
        private void DoStopDownload(List<long> list)
        {
            TransferProcessService.AddStopTaskId(list);
        }

        private void startupItemMI_Click(object sender, RoutedEventArgs e)
        {
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;
            // Sample results expire: more than 2 days after samplejobcompletedtime, the full
            // render is refused. Example: a sample completed 47 hours ago passes; one completed 49
            // hours ago is refused.
            if ((DateTime.Now - vm.samplejobcompletedtime.GetDateTime()) > TimeSpan.FromDays(2))
            {
                MsgBoxEx.ShowMsg(this, "核样启渲超过48小时，请重新提交");
                return;
            }
            MsgBoxEx.ShowMsg(this, "确定开启大图渲染？\n注：如样图渲染完成，默认为已核对效果无误", "", new List<MsgHandler>() {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), ()=>{

        StartMiniRun(vm, true);

                }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"), null)
            });
        }

        /// <summary>
        /// Sends a resume request for the row. Tag carries totip to ResumeTaskItem_Complated, which
        /// casts it back to bool, so Tag must stay a bool.
        /// </summary>
        private void StartMiniRun(TaskVM vm, bool totip)
        {
            ResumeTaskItem item = new ResumeTaskItem();
            item.SendData = new ResumeModel() { Id = vm.Id };
            item.DataCenter = vm.DataCenter;
            item.Tag = totip;
            item.Complated += ResumeTaskItem_Complated;
            item.Errored += ResumeTaskItem_Errored;
            item.Start();
        }

        private void ResumeTaskItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, e.ResultData.Msg, "出错");
        }

        /// <summary>
        /// Runs on the UI thread and clears IsMini on the first matching row. When totip is set, it
        /// also shows success, waits 500 ms and reloads the list with must true.
        /// </summary>
        private void ResumeTaskItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(async () =>
            {
                var item = sender as ResumeTaskItem;
                bool totip = (bool)item.Tag;
                if (totip)
                {
                    MsgBoxEx.ShowMsg(this, "启动成功");
                }
                try
                {
                    long id = item.SendData.Id;
                    foreach (var vm in ListVM)
                    {
                        if (vm.Id == id)
                        {
                            vm.IsMini = false;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                if (totip)
                {
                    await Task.Delay(500);
                    RefreshTaskList(true);
                }
            });
        }

        private void openDirMI_Click(object sender, RoutedEventArgs e)
        {
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;
            OpenTaskDir(vm);
        }

        /// <summary>
        /// Upper-case extensions accepted for AI expansion. AiExtendMI_Click upper-cases the task's
        /// extension before looking it up here.
        /// </summary>
        static string[] CanAiExtArr = new string[] { ".JPG", ".TIF", ".TGA", ".PNG", ".JPEG" };

        private void AiExtendMI_Click(object sender, RoutedEventArgs e)
        {
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;
            string ext = "";
            {
                // The extension is taken from the last dot. Example: "room.final.png" gives
                // ".PNG", which is accepted. A name with no dot gives an empty string, which is
                // rejected.
                int index = vm.renderoutputfilename.LastIndexOf('.');
                if (index != -1)
                {
                    ext = vm.renderoutputfilename.Substring(index).ToUpper();
                }
            }
            if (CanAiExtArr.Contains(ext) == false)
            {
                MsgBoxEx.ShowMsg(this, "该任务格式不支持AI扩图\nAI扩图支持格式：" + string.Join("、", CanAiExtArr), "提示");
                return;
            }
            var width = int.Parse(vm.RenderWidth);
            var height = int.Parse(vm.RenderHeight);

            // The limit is 100,000,000 pixels. Example: 10000 x 10050 = 100,500,000 is rejected;
            // 10000 x 10000 passes.
            if (width * height > 100000000)
            {
                MsgBoxEx.ShowMsg(this, "任务像素大于100M，不支持AI扩图\n例：10000*10050=100500000=100.5M像素不支持AI扩图");
                return;
            }
            if (vm.FileList == null || vm.FileList.Count == 0)
            {
                bool exit = false;
                MsgBoxEx.ShowMsg(this, "这个任务没有出图，你继续看流程还是退出", "提示", new List<MsgHandler>() {
                    new MsgHandler("退出",()=>{
                        exit = true;
                    }),
                    new MsgHandler("继续",null)
                });
                if (exit)
                {
                    return;
                }
            }
            var win = new AiChangeImageSubmitWnd();
            string hasAo = "false";
            string hasMtl = "false";
            string hasColor = "false";
            // TryGetValue writes null when a key is missing, replacing the "false" start value.
            // The == "true" tests below still give false for null.
            vm.Properties.TryGetValue("aochannel_enable", out hasAo);
            vm.Properties.TryGetValue("mtlchannel_enable", out hasMtl);
            vm.Properties.TryGetValue("colorchannel_enable", out hasColor);
            win.ChangeImage = new AiChangeImageModel()
            {
                Id = vm.Id,
                Camera = vm.Camera,
                Filename = vm.TaskName,
                Width = width,
                Height = height,
                HasAO = hasAo == "true",
                HasMtl = hasMtl == "true",
                HasColor = hasColor == "true",
            };

            win.Owner = Window.GetWindow(this);
            if (win.ShowDialog().GetValueOrDefault())
            {
                MsgBoxEx.ShowMsg(this, "", "提示", null, 0, null, new List<ContentExModel>()
                {
                    new ContentExModel("已交AI处理，请在左侧菜单栏【AI扩图管理】\n查看和下载，"),
                    new ContentExModel("48","#00AB74"),
                    new ContentExModel("小时内可下载")
                });
                AITaskListUC.NextShowToRefresh = true;
            }
        }

        /// <summary>
        /// Opens the task's local folder only for status 2 rows that are not extracting. The folder
        /// name comes from the folder template via CalcFilenameFormat2 and is joined to
        /// DownloadDir.
        /// </summary>
        private void OpenTaskDir(TaskVM vm)
        {
            if (vm.Status != 2)
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.Uncompleted"));
                return;
            }
            if (vm.IsExtracting)
            {
                MsgBoxEx.ShowMsg(this, "成图正在解压缩,请稍等");
                return;
            }
            var dirformat = DownloadTaskService.CalcFilenameFormat2(PictureOptional.Current.NormalOptional.DownloadOutputTemplate_Folder, true, "", out var filenameless, 0, vm, new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase));
            ExplorerEx.OpenDir(Path.Combine(vm.DownloadDir, dirformat), null,
           (dir) =>
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.OpenTaskDirNotExist"), handlers: new List<MsgHandler>() {
               new MsgHandler(LanguageS.GetConstText("TaskList.Redownload"), ()=>{
                    ToDownload(vm, true, false);
               }),
               new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"), null)
                });
                return true;
            }, success: (dir) =>
            {
                // The first successful open clears NotOpenDired and rewrites the hidden config
                // with NotInClientOpenned false through WriteDownloadDbFile. Read or parse errors
                // are ignored, and later opens skip this block.
                if (vm.NotOpenDired)
                {
                    vm.NotOpenDired = false;
                    var downloadDbConfigFile = vm.GetDownloadDbConfig(vm.DownloadDir);
                    if (downloadDbConfigFile != null && File.Exists(downloadDbConfigFile))
                    {
                        try
                        {
                            var pdic = JsonConvert.DeserializeObject<PictureDownloadedConfigModel>(File.ReadAllText(downloadDbConfigFile));
                            if (pdic != null)
                            {
                                pdic.NotInClientOpenned = false;
                                WriteDownloadDbFile(downloadDbConfigFile, pdic);
                            }
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }
            });
        }

        /// <summary>
        /// After confirmation, builds one DelTaskItem per selected row and sends them as a group.
        /// DelItems_Complated handles the collected results.
        /// </summary>
        private void BtnBDel_Click(object sender, RoutedEventArgs e)
        {
            MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.DelTasksAspTip"), LanguageS.GetConstText("MsgBox.Warnning"), new List<MsgHandler>() {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), ()=>{
                    var items = new List<DelTaskItem>();

                    foreach (var item in ListVM)
                    {
                        if (item.IsSelected == false)
                        {
                            continue;
                        }
                        DelTaskItem added = new DelTaskItem();
                        // The URL suffix follows the time block: "d5" adds nothing, and any other
                        // UrlSub value is appended. Example: UrlSub "xy" appends "xy" to the
                        // item's Url.
                        added.Url += ftsTimeBlock.UrlSub == "d5" ? "" : ftsTimeBlock.UrlSub;
                        added.ShowId = item.ShowId;
                        added.Id = item.Id.ToString();
                        // Only status 3 rows carry their JobId, which RemoveTaskItem later uses to
                        // mark that job complete.
                        if (item.Status == 3)
                        {
                            added.JobId = item.JobId;
                        }

                        items.Add(added);
                    }

                    var dels = new ApiGroupTemplate<DelTaskItem, ApiResultBasic>(items);
                    dels.Complated += DelItems_Complated;
                    dels.Start();
                }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"), null)
            });
            return;
        }

        private async void DelItems_Complated(object sender, ApiGroupResultModel<DelTaskItem, ApiResultBasic> e)
        {
            string errList = "";
            bool removed = false;
            foreach (var item in e.Results)
            {
                // A null Result is skipped without a message. Successes go through RemoveTaskItem,
                // and each failure adds one line to errList.
                if (item.Result == null)
                {
                    continue;
                }
                if (item.Result.ResultData.IsSuccess())
                {
                    RemoveTaskItem(item.ApiItem);
                    removed = true;
                }
                else
                {
                    // Example: ShowId "A1" with code 1 adds "A1", a tab, the mapped delete-failed
                    // text and a newline.
                    errList += item.ApiItem.ShowId + "\t" + ErrorCodeMapToMsg.GetErrorMsg(item.Result.ResultData.Code, deleteErrorMessages) + "\n";
                }
            }

            if (!string.IsNullOrEmpty(errList))
            {
                MsgBoxEx.ShowMsg(this, "删除任务失败:\n" + errList);
                Debug.LogEx("删除任务失败", errList);
            }

            // When the group did not fully complete or any row was deleted, the list is reloaded
            // after 2 s so that rows show their server state. Successful removals are not
            // taken out of ListVM locally.
            if (e.Status != GARLEZO.Basic.Services.WebApis.ApiGroupStatus.Complated || removed)
            {
                await Task.Delay(2000);
                this.Dispatcher.Invoke(() =>
                {
                    RefreshTaskList();
                });
            }
        }

        void RemoveTaskItem(DelTaskItem delTaskItem)
        {
            // Id was set from a long with ToString, so long.Parse restores the same value.
            long delTasksId = long.Parse(delTaskItem.Id);
            TransferProcessService.AddDeleteTaskId(delTasksId);
            // A job id exists only for rows deleted in status 3, and for them a SetComplatedItem
            // is sent with errors ignored. In every case the id is registered as deleted and its
            // transfers are removed.
            if (!string.IsNullOrEmpty(delTaskItem.JobId))
            {
                SetComplatedItem complItem = new SetComplatedItem();
                complItem.SendData = new ComplateModel() { id = delTasksId, jobid = delTaskItem.JobId };
                complItem.DataCenter = delTaskItem.DataCenter;
                complItem.Errored += (ss, ee) =>
                {
                };
                complItem.Start();
            }

            TransferItemBase.RemoveTransferTaskFromId(delTasksId);
        }

        /// <summary>
        /// Single-delete completion: takes the task out of the transfer bookkeeping, then reloads
        /// the list after 2 s on the UI thread. Failures go to Item_Errored instead.
        /// </summary>
        private async void Item_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {

            var item = sender as DelTaskItem;
            RemoveTaskItem(item);

            await Task.Delay(2000);
            this.Dispatcher.Invoke(() =>
            {
                RefreshTaskList();
            });
        }

        private void DeleteMI_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement menuitem = sender as FrameworkElement;
            CheckMeLine(sender);
            var vm = menuitem.DataContext as TaskVM;
            // Rows in these states must be stopped first. Example: status 1 with UserStopValue 0
            // shows the stop-first message. Status 1 with UserStopValue 1, or status 5 in a mode
            // other than 7, goes straight to the confirmation.
            if (vm.Status == 1 || (vm.Status == 5 && vm.Mode == 7) || vm.Status == 11)
            {
                if (vm.UserStopValue == 0)
                {
                    MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.DelBeforeStop"));
                    return;
                }
            }
            MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.DelTaskAspTip"), "", new List<MsgHandler>() {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), ()=>{
                        var delItem = new DelTaskItem();
                delItem.Url += ftsTimeBlock.UrlSub == "d5" ? "" : ftsTimeBlock.UrlSub;
                delItem.Id = vm.Id.ToString();
                if (vm.Status == 3)
                {
                    delItem.JobId = vm.JobId;
                }
                delItem.Errored += Item_Errored;
                delItem.Complated += Item_Complated;
                delItem.Start();
                }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"), null)
            });
        }

        private void Item_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, ErrorCodeMapToMsg.GetErrorMsg(e.ResultData.Code, deleteErrorMessages));
        }

        /// <summary>
        /// 检查行是否选中
        /// </summary>
        private void CheckMeLine(object sender)
        {
            // Selects the grid row of the sender's TaskVM. A TaskVM that is not in ListVM gives
            // index -1, which leaves no row selected.
            FrameworkElement fe = sender as FrameworkElement;
            dvtMain.SelectedIndex = ListVM.IndexOf(fe.DataContext as TaskVM);
        }

        /// <summary>
        /// 响应新任务创建通知
        /// </summary>
        private void NewTaskCreated(object sender, EventArgs e)
        {
            LogS.Info("new task create to refresh tasklist");
            this.Dispatcher.Invoke(() =>
            {
                // The new task is shown by a direct online refresh only when the view is
                // real-time, on "my tasks" and on the first page. Otherwise the main window is
                // asked to show the current task list, if it implements IMainWnd.
                if (ftsTimeBlock.IsRealTime && com.SelectedIndex == 0 && pageSelector.PageIndex == 0)
                {
                    RefreshTaskList(true, true);
                }
                else
                {
                    (Application.Current.MainWindow as IMainWnd)?.ShowToTaskListCurrent();
                }
            });
        }

        /// <summary>
        /// 预览
        /// </summary>

        private void PreviewMI_Click(object sender, RoutedEventArgs e)
        {
            // Applies the same company rule as the download paths before opening the modal preview
            // with the row's TaskVM.
            CheckMeLine(sender);
            var vm = (sender as FrameworkElement).DataContext as TaskVM;

            var cApp = IRenderAppEx.GetApp(Application.Current);
            var cUser = cApp?.CurrentUser;
            if (cUser != null && vm.CompanyId != 0 && vm.CompanyId != cUser.companyid)
            {
                MsgBoxEx.ShowMsg(this, "该任务不属于当前公司，无法预览");
                return;
            }

            if (TipNoHandleMachine(vm, "开始渲染20分钟内无法使用预览"))
            {
                return;
            }
            PreviewWnd preview = new PreviewWnd();
            preview.CurrentModel = vm;
            preview.Owner = Window.GetWindow(this);
            preview.ShowDialog();
        }

        /// <summary>
        /// Paired with TaskListHideLoading. The refresh button stays disabled while the spinner is
        /// shown.
        /// </summary>
        void TaskListDoLoading()
        {
            btnRefresh.IsEnabled = false;
            loading.Show();
        }

        void TaskListHideLoading()
        {            
            loading.Hide();
            btnRefresh.IsEnabled = true;
        }



        /// <summary>
        /// 刷新任务列表
        /// </summary>
        private async void RefreshTaskList(bool must = true, bool isOnline = false)
        {
            TaskListDoLoading();
            await pageSelector.WaitPageSize();
            // Waits until the pager knows its page size. Then, if no user is logged in yet, it
            // polls every 10 ms on a pool thread until one is.
            if (IRenderAppEx.GetApp(Application.Current).CurrentUser == null)
            {
                await Task.Run(() =>
                {
                    while (IRenderAppEx.GetApp(Application.Current).CurrentUser == null)
                    {
                        Thread.Sleep(10);
                    }
                });
            }

            IGetTaskListItem item = null;
            // Paging follows the datatables convention. Example: PageSize 20 and PageIndex 2 give
            // Start 40 and Length 20.
            DatatablesSenderModel senddata = new DatatablesSenderModel()
            {
                Length = (int)pageSelector.PageSize,
                Start = (int)(pageSelector.PageSize * pageSelector.PageIndex),

                //排序信息
                Columns = new List<ColumnModel>() {
                        new ColumnModel(){ Data = OrderColumnName, Search = new SearchModel(""), Orderable = true, Searchable = false },
                        new ColumnModel(){ Data = "name", Search = new SearchModel(""), Orderable = true, Searchable = false },
                        new ColumnModel(){ Data = "type", Search = new SearchModel("1"), Orderable = false, Searchable = false },
                    },
                Order = new List<OrderModel>()
                    {
                        new OrderModel()
                        {
                            // Index 0 points at the first Columns entry, which holds
                            // OrderColumnName, so ColumnOrder_Click changes the sort key through
                            // that entry. The "type" column is sent with the search value "1".
                            Column = 0,
                            dir=OrderColumnDir
                        }
                    },
            };

            // Index 1 of com is the all-sub-user view. Each view asks CanRefresh with its own key
            // and returns early when refused.
            if (com.SelectedIndex == 1)
            {
                if (await ListViewRefreshEx.CanRefresh(must, TaskListViewType_SubUser, TaskListViewName) == false)
                {
                    return;
                }
                item = new GetSubuserAllTaskListItem();
                // The owner filter is added only when a sub-user was picked in the search box;
                // SubuserId 0 lists every sub-user's tasks.
                if (SubuserId != 0)
                {
                    senddata.Columns.Add(new ColumnModel()
                    {
                        Data = "owner",
                        Search = new SearchModel(SubuserId.ToString())
                    });
                }
            }
            else
            {
                if (await ListViewRefreshEx.CanRefresh(must, TaskListViewType_My, TaskListViewName) == false)
                {
                    return;
                }
                item = new GetTaskListItem();
            }
            item.SendData = senddata;
            // ftsTimeBlock adds its time range on the createtime field to the request.
            ftsTimeBlock.FillPageListItem(item, "createtime");

            item.Errored += GetTaskListItem_Errored;
            item.Complated += GetTaskListItem_Complated;
            item.Exception += GetTaskListItem_Exception;
            // isOnline true clears DataCenter; otherwise AutoHistory is applied. The timeout
            // fallback and NewTaskCreated pass true.
            if (isOnline)
            {
                item.DataCenter = null;
            }
            else
            {
                item.AutoHistory();
            }
            item.Start();
            LogS.Info("to refresh tasklist");
        }

        /// <summary>
        /// Runs on the UI thread. A timeout counts toward tasklistOfflineTimeoutCount only once the
        /// request has already restarted more than 5 times. Example: the first two such timeouts
        /// show the network error, and the third starts an online refresh and returns without a
        /// message.
        /// </summary>
        private void GetTaskListItem_Exception(object sender, Basic.Services.WebApis.ApiExceptionArgs e)
        {
            this.Dispatcher.Invoke(async () =>
            {
                bool stoprecall = false;
                WebException webException = e.Exception as WebException;
                if (webException != null)
                {
                    if (webException.Status == WebExceptionStatus.Timeout)
                    {
                        if ((sender as ApiBasic).TimeoutRestartCount > 5)
                        {
                            tasklistOfflineTimeoutCount++;
                            if (tasklistOfflineTimeoutCount >= 3)
                            {
                                RefreshTaskList(true, true);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    if (e.Exception is StopCallException)
                    {
                        stoprecall = true;
                    }
                }
                TaskListHideLoading();

                await MsgBoxEx.ShowMsgWait(this, 5000, LanguageS.GetConstText("TaskList.NetworkError"));
                LogS.Info(e.Exception.ToString());
                if (stoprecall)
                {
                    throw e.Exception;
                }
            });
        }

        /// <summary>
        /// A server-side error ends the timeout streak and hides the spinner; no message is shown
        /// here.
        /// </summary>
        private void GetTaskListItem_Errored(object sender, ApiEventArgs<DataTablesResult<List<RenderTaskModel>>> e)
        {
            tasklistOfflineTimeoutCount = 0;
            this.Dispatcher.Invoke(TaskListHideLoading);
        }

        /// <summary>
        /// Derives the output name and folder from the rendoutputfilename property. Example:
        /// "D:\out\room.png" gives "room" and "D:\out". With use_client_savepath "TRUE", compared
        /// in lower case, only the name is set and outputdir keeps its old value. Path errors are
        /// logged with the raw value.
        /// </summary>
        void CalcOutput(RenderTaskModel item, ref string outputfilename, ref string outputdir)
        {
            string filepath = null;
            try
            {
                if (item.Properties.ContainsKey("rendoutputfilename"))
                {
                    filepath = item.Properties["rendoutputfilename"];
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        outputfilename = Path.GetFileNameWithoutExtension(filepath);
                        if (item.Properties.ContainsKey("use_client_savepath") == false || item.Properties["use_client_savepath"].ToLower() != "true")
                        {
                            outputdir = Path.GetDirectoryName(item.Properties["rendoutputfilename"]);
                        }
                    }
                }
            }
            catch (Exception)
            {
                LogS.Error("outputfilepath exp:", filepath);
            }
        }

        /// <summary>
        /// Amounts arrive in hundredths and are shown with two decimals and the yuan sign. Example:
        /// gross 1234 gives "12.34元". Refunded wins over everything, mode 0 with freemode 1 shows
        /// 0.00, and mode 7 shows the free text. Every other case shows gross.
        /// </summary>
        private string CalcMoney(int mode, int freemode, double gross, bool refunded)
        {
            string money;
            if (refunded)
            {
                money = LanguageS.GetConstText("App.Refunded");
            }
            else
            {
                if (mode == 0)
                {
                    if (freemode == 2)
                    {
                        money = (gross / 100.0).ToString("F2") + "元";
                    }
                    else if (freemode == 1)
                    {
                        money = "0.00元";
                    }
                    else
                    {
                        money = (gross / 100.0).ToString("F2") + "元";
                    }
                }
                else if (mode == 7)
                {
                    money = "免收费";
                }
                else
                {
                    money = (gross / 100.0).ToString("F2") + "元";
                }
            }
            return money;
        }
        private void GetTaskListItem_Complated(object sender, ApiEventArgs<DataTablesResult<List<RenderTaskModel>>> e)
        {
            tasklistOfflineTimeoutCount = 0;
            if (e.ResultData.Data == null || e.ResultData.Data.Count == 0)
            {
                // An empty page beyond the first makes the pager jump to the last page for
                // RecordsFiltered and skips binding; an empty first page binds an empty list.
                // Example: Start 40 returning no rows with RecordsFiltered 35 calls
                // ResetLastPage(35).
                if ((sender as IPageListItem).SendData.Start != 0)
                {
                    //如果页码当前有值
                    this.Dispatcher.Invoke(() =>
                    {
                        pageSelector.ResetLastPage((uint)e.ResultData.RecordsFiltered);
                    });
                    return;
                }
            }

            var listvm = new List<TaskVM>();
            {
                // BuildItem turns each RenderTaskModel into a TaskVM through this lambda and
                // returns a list of error texts, which are shown after binding.
                var buildErrors = ListItemSourceEx.BuildItem(listvm, e.ResultData.Data, (item, index) =>
                {
                    // Missing Properties and Flags are replaced with empty ones, so the
                    // ContainsKey lookups here and the later flag merges and clone and mail code
                    // always get a dictionary and a list.
                    if (item.Properties == null)
                    {
                        item.Properties = new Dictionary<string, string>();
                    }
                    if (item.Flags == null)
                    {
                        item.Flags = new List<string>();
                    }
                    var money = CalcMoney(item.Mode, item.freemode, item.Gross, item.Refunded);
                    string outputfilename = "";
                    string outputdir = "";
                    CalcOutput(item, ref outputfilename, ref outputdir);

                    var isGpu = item.IsGpuMode;

                    var ownerName = item.OwnerName;
                    // Example: with SubuserId 9 and SubuserUsername "u1", a row owned by 9 with
                    // OwnerName "n2" shows "u1(n2)". A row with OwnerName "u1" stays "u1".
                    if (item.owner == SubuserId && item.OwnerName != SubuserUsername)
                    {
                        ownerName = $"{SubuserUsername}({item.OwnerName})";
                    }

                    var rendertime = "";

                    // The speed re-render label gives "-", and mode 15 keeps the empty string.
                    // Otherwise GPU passes the machine total with 1, CPU with ThreadCount 0 gives
                    // "-", and any other case passes the thread total with ThreadCount.
                    if (item.Labels?.Contains("task_speed_re_render") ?? false)
                    {
                        rendertime = "-";
                    }
                    else
                    {
                        if (item.Mode != 15)
                        {
                            if (isGpu)
                            {
                                rendertime = item.rendertimemachinetotal.ToTimeSpanText_FromS(1);
                            }
                            else
                            {
                                if (item.ThreadCount == 0)
                                {
                                    rendertime = "-";
                                }
                                else
                                {
                                    rendertime = item.RenderTimeThreadTotal.ToTimeSpanText_FromS(item.ThreadCount);
                                }
                            }
                        }
                    }
                    TaskVM newItem = new TaskVM()
                    {
                        Mode = item.Mode,
                        DataCenter = item.dcValue,
                        Refunded = item.Refunded,
                        freemode = item.freemode,
                        Priority = item.Priority,
                        suspendtype = item.suspendtype,
                        suspendreason = item.suspendreason,
                        changepoolsource = item.changepoolsource,
                    };
                    // A zip output counts as one file. Example: a zip plus 3 files gives 1; no zip
                    // and 3 files gives 3; no zip and a null list gives 0.
                    newItem.DownloadFileCount = item.renderoutputzipfile != null ? 1 : (item.RenderOutputFiles?.Count ?? 0);
                    newItem.HistoryTask = item.HistoryTask;
                    newItem.SMoney = money;
                    newItem.Id = item.ID;
                    newItem.tasktimeoutminutes = item.tasktimeoutminutes;
                    newItem.VipLevel = item.viplevel;
                    newItem.ShowId = item.ShowId;
                    newItem.FileNameFormat = TaskFileNameFormat;
                    newItem.StoppedSaveImage = item.StoppedSaveImage;
                    newItem.CreateDayIndex = item.CreateDayIndex;
                    newItem.TaskName = item.Name;
                    newItem.UserStopped = item.UserStopped;
                    newItem.SoftVersion = item.SoftVersion;
                    newItem.FrameList = item.FrameList;
                    newItem.FrameCount = item.FrameCount;
                    newItem.SampleJobId = item.samplejobid;
                    newItem.RenderCard = item.RealCouponGross;
                    newItem.IsMini = item.IsMiniCaleResult;
                    newItem.Mode12Free = item.Properties.ContainsKey("mode12free") && item.Properties["mode12free"] == "true";
                    newItem.JobId = item.jobid;
                    newItem.PostTime = item.CreateTime.GetDateTime().ToString("MM-dd HH:mm");
                    newItem.StartTime = item.StartTime;
                    newItem.CreateTime = item.CreateTime;
                    newItem.Server = item.Server;
                    newItem.Status = item.Status;
                    newItem.IsFreeMode = item.freemode == 1;
                    newItem.Camera = item.Camera;
                    newItem.Note = item.Note;
                    newItem.ZipFileSize = item.renderzipfilesize;
                    newItem.RenderMode = isGpu ? "GPU" : "CPU";
                    newItem.RenderTime = rendertime;
                    newItem.DbrGross = item.DbrGross / 100.0;
                    newItem.FileList = item.RenderOutputFiles;
                    newItem.OutputZipFile = item.renderoutputzipfile;
                    newItem.Is360Camera = item.Is360Camera;
                    newItem.MachineLimit = item.MachineLimit;
                    newItem.IsNightMode = item.IsNightMode;
                    newItem.ThreadCount = item.ThreadCount;
                    // Main and sample chunks are added. Example: 4 plus 2 gives 6.
                    newItem.RenderingCount = item.RenderingChunks + item.samplejobrenderingchunks;
                    // Width and height stay strings and are null when missing. CloneTaskBtn_Click
                    // and AiExtendMI_Click parse them with int.Parse.
                    newItem.RenderHeight = item.Properties.ContainsKey("renderheight") ? item.Properties["renderheight"] : null;
                    newItem.RenderWidth = item.Properties.ContainsKey("renderwidth") ? item.Properties["renderwidth"] : null;
                    newItem.LightJobGross = item.LightJobGross;
                    newItem.LightJobTimeThreadTotal = item.LightJobTimeThreadTotal;
                    newItem.LightJobTimeTotal = item.LightJobTimeTotal;
                    newItem.LightRate = item.LightRate;
                    newItem.LightStatus = item.LightJobStatus;
                    newItem.UserStopValue = item.UserForceStop;
                    newItem.Properties = item.Properties;
                    // Clone is offered only when the camera list that CloneTaskBtn_Click
                    // deserializes is present.
                    newItem.CanCloneTask = item.Properties.ContainsKey("__clonetaskcameras");
                    newItem.Flags = item.Flags;
                    newItem.VipMoney = item.minigross;
                    newItem.IsDownloaded = item.Downloaded != 0;
                    newItem.renderoutputfilename = item.renderoutputfilename;
                    newItem.Owner = item.owner;
                    newItem.CompanyId = item.companyid;
                    newItem.OutputFilename = outputfilename;
                    newItem.OwnerName = ownerName;
                    newItem.OutputDir = outputdir;
                    newItem.renderzipfile = item.RenderZipFile;
                    // A CompletedTime of 0 or less shows "-".
                    newItem.CompletedTime = item.CompletedTime <= 0 ? "-" : item.CompletedTime.GetDateTime().ToString("MM-dd HH:mm");
                    newItem.samplejobcompletedtime = item.samplejobcompletedtime;
                    newItem.RenderOutputDir = item.RenderOutputDir;
                    newItem.Money = item.NetGross / 100.0;
                    // -1 marks a missing original price and becomes NaN; otherwise hundredths are
                    // converted. Example: 2500 gives 25.
                    newItem.OMoney = item.OriginalGross == -1 ? double.NaN : item.OriginalGross / 100.0;
                    newItem.RenderName = item.rendername;
                    newItem.Plugins = item.Plugins;
                    newItem.task96timecost = item.task96timecost;

                    LogS.Info("taskinfo:", item.ID, JsonConvert.SerializeObject(item.Properties));
                    // Sample-only rows show the sample job's time and completion instead of the
                    // full task's values set above.
                    if (newItem.IsMini)
                    {
                        newItem.RenderTime = item.samplejobtimethreadtotal.ToTimeSpanText_FromS(item.ThreadCount);
                        newItem.CompletedTime = item.samplejobcompletedtime.GetDateTime().ToString("MM-dd HH:mm");
                    }
                    newItem.Labels = item.Labels;
                    // Labels become display flags. double11_act2 sets exactly one of FreeCoupon
                    // (when task_free_by_coupon is also present) or Mian. The other three labels
                    // each set their own flag independently.
                    if (item.Labels != null && item.Labels.Count > 0)
                    {
                        if (item.Labels.Contains("double11_act2"))
                        {
                            if (item.Labels.Contains("task_free_by_coupon"))
                            {
                                newItem.IsLabel_FreeCoupon = true;
                            }
                            else
                            {
                                newItem.IsLabel_Mian = true;
                            }
                        }
                        if (item.Labels.Contains("double11_act3"))
                        {
                            newItem.IsLabel_Jian = true;
                        }
                        if (item.Labels.Contains("double11_act1_1"))
                        {
                            newItem.IsLabel_144 = true;
                        }
                        if (item.Labels.Contains("task_half_discount"))
                        {
                            newItem.IsHalf = true;
                        }
                    }
                    // sendtype 1 sets the same mail label that the mail windows set after a
                    // confirmed send.
                    if (item.sendtype == 1)
                    {
                        newItem.IsLabel_ToMail = true;
                    }
                    ////是否可下载
                    if (item.Status == 2 && item.RenderOutputFiles != null && item.RenderOutputFiles.Count > 0)
                    {
                        // For a finished row with outputs, the expected local path of the first
                        // file decides IsCanDownloaded. When the server reports the task as
                        // downloaded, the hidden config is read to restore NotOpenDired and
                        // DownloadFileNotChanged. Any exception leaves the defaults.
                        try
                        {
                            string downloadDir = null;
                            if (File.Exists(DownloadMgr.CalcSavePathToDir(ref downloadDir, newItem, item.RenderOutputFiles.First(), false, false, true)))
                            {
                                newItem.IsCanDownloaded = true;
                                ////检查是否已围观（read是否有属性true）
                                if (newItem.IsDownloaded)
                                {
                                    // At most two passes: first in the folder CalcSavePathToDir
                                    // returned, then in newItem.DownloadDir. Example: a config
                                    // missing from both logs twice and keeps the defaults; one
                                    // found in the first folder stops at once.
                                    int tryCount = 0;
                                    while (true)
                                    {
                                        var downloadDbConfigFile = newItem.GetDownloadDbConfig(downloadDir);
                                        if (File.Exists(downloadDbConfigFile))
                                        {
                                            try
                                            {
                                                var pdic = JsonConvert.DeserializeObject<PictureDownloadedConfigModel>(File.ReadAllText(downloadDbConfigFile));
                                                if (pdic != null)
                                                {
                                                    newItem.NotOpenDired = pdic.NotInClientOpenned;
                                                    var allFilesExist = true;
                                                    foreach (var file in pdic.FileList)
                                                    {
                                                        if (!File.Exists(file))
                                                        {
                                                            // allFilesExist ends up true only when
                                                            // every file recorded at download time still exists.
                                                            // One missing file sets it false, and that value
                                                            // becomes DownloadFileNotChanged.
                                                            allFilesExist = false;
                                                            break;
                                                        }
                                                    }
                                                    newItem.DownloadFileNotChanged = allFilesExist;
                                                }
                                            }
                                            catch (Exception)
                                            {

                                            }
                                            break;
                                        }
                                        LogS.Info("calc download dbconfig:", downloadDbConfigFile, newItem.Id);
                                        if (tryCount == 1)
                                        {
                                            break;
                                        }
                                        downloadDir = newItem.DownloadDir;
                                        tryCount++;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (item.Mode == 15 && item.Status == 1)
                    {
                        //显示任务优惠信息
                        newItem.SMoney = $@"{newItem.OMoney.ToString("0.##")}元";
                    }

                    // Applied last, so sample-only rows show 0.00 even over the mode 15
                    // original-price text set just above.
                    if (item.IsMiniCaleResult)
                    {
                        newItem.SMoney = "0.00元";
                    }
                    return newItem;
                }, new TaskVM());

                // UI-thread step. The transfer service gets the new rows first, the batch buttons
                // are disabled and select-all is cleared for the new set, and the pager gets
                // RecordsFiltered. Then ListVM and ItemsSource switch together.
                this.Dispatcher.Invoke(() =>
                {
                    TransferProcessService.ChangeTaskList(listvm);
                    moneyx.Text = IRenderAppEx.GetApp(Application.Current).CurrentUser.VipDiscountGross.GrossToFloatMoneyText();
                    btnBDel.IsEnabled = false;
                    btnSendMail.IsEnabled = false;
                    btnStopDownload.IsEnabled = false;
                    btnMiniStart.IsEnabled = false;
                    chkAll.IsChecked = false;
                    pageSelector.Refresh((uint)e.ResultData.RecordsFiltered);
                    dvtMain.ItemsSource = ListVM = listvm;
                    TaskListHideLoading();

                    // The owner column is shown only in the sub-user view and hidden for the
                    // user's own list.
                    if (sender is GetSubuserAllTaskListItem)
                    {
                        if (gvcOwnerName.IsVisibility == false)
                        {
                            gvcOwnerName.IsVisibility = true;
                        }
                    }
                    else
                    {
                        if (gvcOwnerName.IsVisibility == true)
                        {
                            gvcOwnerName.IsVisibility = false;
                        }
                    }
                });
                // Build errors are reported after the list is bound, as one message joined with
                // semicolons.
                if (buildErrors.Count > 0)
                {
                    MsgBoxEx.ShowMsg(this, "数据出错：\n" + string.Join(";", buildErrors) + "\n请联系客服解决", "出错");
                }
            }
        }

        /// <summary>
        /// Handles single-task refetches from TaskInfoChangeFromId. Status 2 ids are collected.
        /// Those whose data center is unavailable are held back from auto-download and reported
        /// once at the end.
        /// </summary>
        private void GetTask_Complated(object sender, ApiEventArgs<ApiResultBasic<List<RenderTaskModel>>> e)
        {
            if (e.ResultData.Data == null)
            {
                return;
            }
            if (StaticSwicthes.LogPlus)
            {
                LogS.Error(@$"task completed call result:
{e.RawData}");
            }
            List<long> list = new List<long>();
            List<long> unDataCenterList = new List<long>();

            foreach (var item in e.ResultData.Data)
            {
                if (item.Status == 2)
                {
                    list.Add(item.ID);
                    if (ApiBasicItemChooseIpEx.CanDataCenter(item.DataCenter) == false)
                    {
                        unDataCenterList.Add(item.ID);
                    }
                }
            }

            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (list.Count > 0)
                    {
                        List<string> gstatus = new List<string>();
                        foreach (var item in ListVM)
                        {
                            gstatus.Add($@"{item.Id}:{item.Status}");
                        }
                        LogS.Info($@"task render complate：", $@"{string.Join(";", list)}
{string.Join(";", gstatus)}");
                    }

                    // Each result updates the first matching bound row. Results with no row still
                    // go on to the notify and auto-download steps.
                    foreach (var item in e.ResultData.Data)
                    {
                        foreach (var item2 in ListVM)
                        {
                            if (item2.Id == item.ID)
                            {
                                item2.Flags = item.Flags;
                                item2.Status = item.Status;
                                if (item2.Status == 0)
                                {
                                    item2.RefreshCreateTime();
                                }
                                item2.LightStatus = item.LightJobStatus;
                                item2.suspendtype = item.suspendtype;
                                item2.suspendreason = item.suspendreason;
                                item2.changepoolsource = item.changepoolsource;
                                item2.DbrGross = item.DbrGross / 100.0;
                                item2.RenderingCount = item.RenderingChunks + item.samplejobrenderingchunks;
                                item2.LightRate = item.LightRate;
                                item2.LightJobTimeTotal = item.LightJobTimeTotal;
                                item2.LightJobTimeThreadTotal = item.LightJobTimeThreadTotal;
                                item2.LightJobGross = item.LightJobGross;
                                item2.RenderCard = item.RealCouponGross;
                                item2.IsDownloaded = item.Downloaded != 0;
                                item2.JobId = item.jobid;
                                item2.UserStopped = item.UserStopped;
                                item2.StoppedSaveImage = item.StoppedSaveImage;
                                item2.IsFreeMode = item.freemode == 1;
                                item2.UserStopValue = item.UserForceStop;
                                item2.samplejobcompletedtime = item.samplejobcompletedtime;
                                item2.CompletedTime = item.CompletedTime <= 0 ? "-" : item.CompletedTime.GetDateTime().ToString("MM-dd HH:mm");
                                item2.RenderOutputDir = item.RenderOutputDir;
                                item2.StartTime = item.StartTime;
                                item2.Refunded = item.Refunded;
                                item2.IsMini = item.IsMiniCaleResult;
                                item2.SampleJobId = item.samplejobid;
                                item2.ThreadCount = item.ThreadCount;
                                item2.VipMoney = item.minigross;
                                // Price, render time and file lists change only on status 2, where
                                // RefreshFileList re-reads the output. Status 3 only re-raises
                                // Flags, which were replaced above, and status 1 in mode 15 shows
                                // the original price.
                                if (item2.Status == 2)
                                {
                                    item2.Money = item.Gross / 100.0;
                                    item2.OMoney = item.OriginalGross == -1 ? double.NaN : item.OriginalGross / 100.0;
                                    item2.SMoney = CalcMoney(item.Mode, item.freemode, item.Gross, item.Refunded);
                                    var gpu = item.IsGpuMode;
                                    item2.RenderMode = gpu ? "GPU" : "CPU";

                                    if (item.Labels?.Contains("task_speed_re_render") ?? false)
                                    {
                                        item2.RenderTime = "-";
                                    }
                                    else if (item.Mode != 15)
                                    {
                                        // Same GPU and CPU choice as the list build.
                                        item2.RenderTime = gpu ? item.rendertimemachinetotal.ToTimeSpanText_FromS(1) : item.RenderTimeThreadTotal.ToTimeSpanText_FromS(item.ThreadCount);
                                    }
                                    if (item2.IsMini)
                                    {
                                        item2.RenderTime = item.samplejobtimethreadtotal.ToTimeSpanText_FromS(item.ThreadCount);
                                        item2.CompletedTime = item.samplejobcompletedtime.GetDateTime().ToString("MM-dd HH:mm");
                                    }
                                    item2.FileList = item.RenderOutputFiles;
                                    item2.OutputZipFile = item.renderoutputzipfile;
                                    item2.RefreshFileList();
                                }
                                else if (item2.Status == 3)
                                {
                                    item2.RefreshProperty(nameof(item2.Flags));
                                }
                                else if (item2.Status == 1 && item2.Mode == 15)
                                {
                                    item2.OMoney = item.OriginalGross == -1 ? double.NaN : item.OriginalGross / 100.0;
                                    item2.SMoney = $"{item2.OMoney.ToString("0.##")}元";
                                }
                                if (item2.IsMini)
                                {
                                    item2.SMoney = "0.00元";
                                }
                                break;
                            }
                        }

                        // When enabled, each status 2 result adds a type 1 notice with its ShowId
                        // and server-adjusted time. This happens on every refetch that returns
                        // status 2.
                        if (PictureOptional.Current.NormalOptional.IsRenderComplatedDoNotify)
                        {
                            if (item.Status == 2)
                            {
                                LogS.InfoEx("render new notify", item.ShowId);
                                GARLEZO.Basic.LocalStorage.AddNotify(new NotifyModel()
                                {
                                    Type = 1,
                                    Content = string.Format(LanguageS.GetConstText("NotifyList.TaskCompleteFormat"), item.ShowId),
                                    AddTime = DateTime.Now.GetServerTime(),
                                });
                            }
                        }

                        {//自动下载的情况
                            // Auto-download skips a completed task that has no outputs, has
                            // autodownload explicitly false (null counts as allowed), is too old
                            // for CheckTaskCanDownload, has Downloaded equal to 2, or sits in an
                            // unavailable data center. Each skip uses continue, which also ends
                            // this result's processing.
                            if (PictureOptional.Current.NormalOptional.IsAutoDownload &&
                                item.Status == 2)
                            {

                                if (item.RenderOutputFiles == null && item.renderoutputzipfile == null)
                                {
                                    continue;
                                }
                                if (item.autodownload.HasValue)
                                {
                                    if (!item.autodownload.Value)
                                    {
                                        continue;
                                    }
                                }
                                if (DownloadTaskService.CheckTaskCanDownload(item.CreateTime) == false)
                                {
                                    continue;
                                }
                                if (item.Downloaded == 2)
                                {
                                    continue;
                                }
                                if (unDataCenterList.Contains(item.ID))
                                {
                                    continue;
                                }
                                // Runs off the UI thread, so the 2 s wait does not block it. A
                                // main account balance failure shows a message and stops.
                                Task.Run(() =>
                                {
                                    ///账号余额比较小的时候，把后端充值数据库的操作也延迟2秒执行，这样保证了大部分充值操作能立即生效并下载；极个别的在下载了完后才更新用户余额，可重试下载；
                                    if (IRenderAppEx.BalanceCheck_CompanySubUserCheckMain(Application.Current) == false)
                                    {
                                        MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("BalanceLess0CannotDownloadMain"));
                                        return;
                                    }
                                    Thread.Sleep(2000);
                                    string outputdir = "";
                                    string outputfilename = "";
                                    CalcOutput(item, ref outputfilename, ref outputdir);
                                    var vm = new TaskVM()
                                    {
                                        Id = item.ID,
                                        FileList = item.RenderOutputFiles,
                                        DownloadFileCount = item.renderoutputzipfile != null ? 1 : (item.RenderOutputFiles?.Count ?? 0),
                                        CreateTime = item.CreateTime,
                                        Server = item.Server,
                                        CreateDayIndex = item.CreateDayIndex,
                                        Camera = item.Camera,
                                        OutputFilename = outputfilename,
                                        ShowId = item.ShowId,
                                        Properties = item.Properties,
                                        Owner = item.owner,
                                        CompanyId = item.companyid,
                                        FileNameFormat = TaskFileNameFormat,
                                        TaskName = item.Name,
                                        OutputDir = outputdir,
                                        IsMini = item.IsMiniCaleResult,
                                        DataCenter = item.DataCenter,
                                        OutputZipFile = item.renderoutputzipfile,
                                    };
                                    // Called with notip false, so guard failures show their
                                    // messages.
                                    ToDownload(vm, false, false);
                                });
                            }
                        }
                    }
                    // Shown once per result set, with a fixed uniqueId, however many tasks were
                    // held back.
                    if (unDataCenterList.Count > 0)
                    {
                        MsgBoxEx.ShowNotify(this, LanguageS.GetConstText("DownloadDataCenterDisabledErrorTitle"), Basic.Services.Languages.LanguageS.GetConstText("DownloadFrameDataCenterDisabledError"), GARLEZO.Basic.Models.ShowMsg.BoxCategory.Warning, uniqueId: "download frame datacenter disabled");
                    }
                }
                catch (Exception ex)
                {
                    LogS.Error(ex.ToString());
                }
            });
        }

        /// <summary>
        /// 刷新按钮
        /// </summary>
        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            // The only call in this class with must false; every other path passes true.
            RefreshTaskList(false);
        }

        /// <summary>
        /// 页面选择
        /// </summary>
        private void pageSelector_PageSelectionChanged(object sender, EventArgs e)
        {
            RefreshTaskList();
        }

        /// <summary>
        /// 搜索按钮
        /// </summary>
        private void SearchTextButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshTaskList();
        }

        // 搜索框快捷键处理
        private void SearchKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the button. Null arguments are fine because that
            // handler does not read them.
            if (e.Key == Key.Return) // 回车键
            {
                SearchTextButton_Click(null, null);
            }
        }

        /// <summary>
        /// 复制编号按钮点击事件
        /// </summary>
        private async void CopyTaskIdBtn_Click(object sender, RoutedEventArgs e)
        {
            // Copies one row's ShowId; rows without one do nothing. Clipboard.SetText can throw
            // when another process holds the clipboard, and that lands in the catch.
            try
            {
                if (sender is Button button && button.DataContext is TaskVM task && !string.IsNullOrEmpty(task.ShowId))
                {
                    System.Windows.Clipboard.SetText(task.ShowId);
                    await MsgBoxEx.ShowMsgWait(this, 1000, "任务编号已复制");
                }
            }
            catch (Exception ex)
            {
                LogS.Error("复制任务编号失败", ex.Message);

                await MsgBoxEx.ShowMsgWait(this, 1000, "复制失败");                
            }
        }


        /// <summary>
        /// 批量复制按钮点击事件
        /// </summary>
        private async void btnCopySelected_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedTasks = ListVM.Where(t => t.IsSelected).ToList();
                if (selectedTasks.Count == 0)
                {
                    await MsgBoxEx.ShowMsgWait(this, 1000, "请先选择任务");

                    return;
                }

                // Rows without a ShowId are left out of both the text and the count. Example: 3
                // selected rows, one without a ShowId, copy 2 lines and report 2.
                var showIds = selectedTasks.Where(t => !string.IsNullOrEmpty(t.ShowId)).Select(t => t.ShowId).ToList();
                if (showIds.Count > 0)
                {
                    System.Windows.Clipboard.SetText(string.Join("\n", showIds));
                    await MsgBoxEx.ShowMsgWait(this, 1000, $"已复制 {showIds.Count} 个任务编号");
                }
            }
            catch (Exception ex)
            {
                LogS.Error("批量复制任务编号失败", ex.Message);
                await MsgBoxEx.ShowMsgWait(this, 1000, "复制失败");
            }
        }


        #region 批量操作
        /// <summary>
        /// Recomputes the batch button states from the current selection after a row checkbox
        /// click.
        /// </summary>
        private void OneItem_Click(object sender, RoutedEventArgs e)
        {
            var vm = (sender as CheckBox).DataContext as TaskVM;
            dvtMain.SelectedIndex = ListVM.IndexOf(vm);
            int selectedCount = 0;
            bool? canStopDownload = null;
            bool? canStartMini = null;
            foreach (var item in ListVM)
            {
                if (item.IsSelected == false)
                {
                    continue;
                }
                else
                {
                    selectedCount++;
                }
                // canStopDownload ends true only if every selected row is downloading. One row
                // that is not sets it false, and false never turns back to true. Example:
                // downloading then idle gives false, and idle then downloading also gives false.
                // No selection leaves null, which is read as false.
                if (item.IsTransferingItem && item.TransferType.HasFlag(TransferType.Download))
                {
                    if (canStopDownload == null || canStopDownload == true)
                    {
                        canStopDownload = true;
                    }
                    else
                    {
                        canStopDownload = false;
                    }
                }
                else
                {
                    canStopDownload = false;
                }
                // The same rule applies to sample start: every selected row must be a sample-only
                // task in status 2.
                if (item.IsMini && item.Status == 2)
                {
                    if (canStartMini == null || canStartMini == true)
                    {
                        canStartMini = true;
                    }
                    else
                    {
                        canStartMini = false;
                    }
                }
                else
                {
                    canStartMini = false;
                }
            }
            // Download and copy need at least one selected row. Below, selecting all rows checks
            // select-all, selecting none clears it and disables delete and mail, and selecting
            // some sets the indeterminate null state.
            btnStopDownload.IsEnabled = canStopDownload.GetValueOrDefault();
            btnMiniStart.IsEnabled = canStartMini.GetValueOrDefault();
            btnAllDownload.IsEnabled = selectedCount > 0 ? true : false;
            btnCopySelected.IsEnabled = selectedCount > 0;

            // With an empty list selectedCount and Count are both 0, so "select all" shows checked and batch
            // delete and mail stay enabled.
            if (selectedCount == ListVM.Count)
            {
                chkAll.IsChecked = true;
            }
            else if (selectedCount == 0)
            {
                chkAll.IsChecked = false;
                btnBDel.IsEnabled = false;
                btnSendMail.IsEnabled = false;
                return;
            }
            else
            {
                chkAll.IsChecked = null;
            }
            btnBDel.IsEnabled = true;
            btnSendMail.IsEnabled = true;
        }

        /// <summary>
        /// 全选按钮被点击
        /// </summary>
        private void chkAll_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate box reads as false. Stop-download and sample-start keep their
            // state; only delete, mail, download and copy follow the new state.
            bool is_checked = (sender as CheckBox).IsChecked.GetValueOrDefault();
            foreach (var item in ListVM)
            {
                item.IsSelected = is_checked;
            }
            if (is_checked)
            {
                btnBDel.IsEnabled = true;
                btnSendMail.IsEnabled = true;
                btnAllDownload.IsEnabled = true;
                btnCopySelected.IsEnabled = true;
            }
            else
            {
                btnBDel.IsEnabled = false;
                btnSendMail.IsEnabled = false;
                btnAllDownload.IsEnabled = false;
                btnCopySelected.IsEnabled = false;
            }
        }
        #endregion

        private void TaskListViewColumnCustomBtn_Click(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                new ControlController().GetLogs(new LogGetterModel()
                {
                    OffsetDay = 4
                });
            }).Start();
            // The column menu is attached to the button, and the button is stored in the menu's
            // Tag so ContextMenu_Closed can detach it.
            var contextMenu = ListViewColumnDef.BuildDataTableColumnHandleContextMenu(dvtMain);
            var btn = sender as Button;
            btn.ContextMenu = contextMenu;
            contextMenu.Tag = btn;
            btn.ContextMenu.Closed += ContextMenu_Closed;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Detaching after close means each click builds and opens a fresh menu.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            ((sender as ContextMenu).Tag as Button).ContextMenu = null;
        }


        /// <summary>
        /// 列表选择组合框选中项改变
        /// </summary>
        private void com_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the control is loaded. A change goes back to page 0 and reloads. The
            // sub-user search appears only on index 1, which also loads the sub-user list if it is
            // still null.
            if (this.IsLoaded)
            {
                //切到所有账号要刷新列表
                pageSelector.PageIndex = 0;
                RefreshTaskList();
                if (com.SelectedIndex == 1)
                {
                    search.Visibility = Visibility.Visible;
                    if (SubuserListUC.SubuserList == null)
                    {
                        SubuserListUC.RefreshSubuserList();
                    }
                }
                else
                {
                    search.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 列排序
        /// </summary>
        private void ColumnOrder_Click(object sender, int e)
        {
            // Returns before the loading element exists. -1 means ascending, and any other value
            // means descending. Example: 1 gives descending.
            if (loading == null)
            {
                return;
            }
            OrderColumnName = (sender as KxGridViewColumn).ColumnName;
            OrderColumnDir = (e == -1 ? OrderType.Asc : OrderType.Desc);
            RefreshTaskList();
        }

        /// <summary>
        /// 整个任务已下载的成图信息
        /// </summary>
        private void ShowFilesTouched(object sender, EventArgs e)
        {
            // Lists the task's files in DownloadFileMapWnd and hands this control to the window as
            // TaskListUC. A row without files gets a message instead.
            TaskVM vm = (sender as FrameworkElement).DataContext as TaskVM;
            if (vm.FileList == null || vm.FileList.Count == 0)
            {
                MsgBoxEx.ShowMsg(this, "无文件");
                return;
            }
            DownloadFileMapWnd win = new DownloadFileMapWnd();
            win.Owner = Window.GetWindow(this);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.TaskVM = vm;
            win.TaskListUC = this;
            win.ShowDialog();
        }

        /// <summary>
        /// Returns the list to my tasks, real time and page 0. The combo's handler is detached
        /// around the index change so it does not reload on its own, and a single RefreshTaskList
        /// follows only if something changed. Example: the sub-user view on page 3 gives one
        /// reload; a list already at the defaults gives none.
        /// </summary>
        public void Change(string param)
        {
            if (param == "current")
            {
                bool nextChange = false;
                if (com.SelectedIndex == 1)
                {
                    com.SelectionChanged -= com_SelectionChanged;
                    com.SelectedIndex = 0;
                    com.SelectionChanged += com_SelectionChanged;
                    nextChange = true;
                }
                if (!ftsTimeBlock.IsRealTime)
                {
                    ftsTimeBlock.ChangeToReadTime();
                    nextChange = true;
                }
                if (pageSelector.PageIndex != 0)
                {
                    pageSelector.PageIndex = 0;
                    nextChange = true;
                }
                if (nextChange)
                {
                    RefreshTaskList();
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = ListVM.First();
            vm.Flags = new List<string>();
            vm.RefreshProperty(nameof(vm.Flags));
        }

        /// <summary>
        /// Stores the chosen sub-user, which is used for the owner filter and owner name
        /// formatting, then reloads.
        /// </summary>
        private void search_Search(object sender, EventArgs e)
        {
            SubuserId = search.SelectedId;
            SubuserUsername = search.SelectedUsername;
            RefreshTaskList();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var win = new PreviewWnd();
            win.ShowDialog();
        }

        private void AiExtendBtn_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
