using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.Services.Tasks;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Services;
using GARLEZO.Video.Views.Wnds;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Video.Views.UCs
{
    /// <summary>
    /// The video client's task list page, which MainWindow.ShowCurrentTaskList and
    /// ShowToTaskListCurrent open with "current". It lists the user's tasks (or the sub-accounts'
    /// tasks) page by page over the chosen time range as RenderTaskVM rows, whose status text and
    /// pause rules come from the converters beside RenderTaskVM. Each row can be stopped, paused,
    /// resumed, deleted, given a priority and marked downloaded, and opens TaskDetailWnd (frames,
    /// preview, download). The upload list (UploadListUC) is shown on its own tab.
    /// </summary>
    public partial class TaskListUC : UserControl, GARLEZO.Basic.Services.App.IContentUC
    {
        private List<RenderTaskVM> ListVM = new List<RenderTaskVM>();

        public TaskListUC()
        {
            InitializeComponent();
            this.Loaded += TaskListUC_Loaded;
            this.Unloaded += TaskListUC_Unloaded;
        }

        private void TaskListUC_Loaded(object sender, RoutedEventArgs e)
        {
            ftsTimeBlock.InitRefresh(pageSelector.ResetFirstPage);
            // Only a main account has sub-accounts whose tasks it can list.
            if (Application.Current.GetApp().CurrentUser?.Type == UserType.Primary)
            {
                com.Visibility = Visibility.Visible;
            }
            // The events are static: removed first so a second Loaded does not attach twice.
            CreateTaskService.NewTaskCreated -= NewTaskCreated;
            CreateTaskService.NewTaskCreated += NewTaskCreated;
            NotifyController.TaskStatusChanged -= NotifyController_TaskChanged;
            NotifyController.TaskStatusChanged += NotifyController_TaskChanged;
            NotifyController.TaskStopped -= NotifyController_TaskChanged;
            NotifyController.TaskStopped += NotifyController_TaskChanged;
            RefreshTaskList();
        }

        private void TaskListUC_Unloaded(object sender, RoutedEventArgs e)
        {
            CreateTaskService.NewTaskCreated -= NewTaskCreated;
            NotifyController.TaskStatusChanged -= NotifyController_TaskChanged;
            NotifyController.TaskStopped -= NotifyController_TaskChanged;
        }

        /// <summary>
        /// "current" goes back to the newest tasks: the task tab, the user's own tasks, the real-time
        /// range and the first page; the list is reloaded when one of these changed.
        /// </summary>
        public void Change(string param)
        {
            if (param != "current")
            {
                return;
            }
            rTasks.IsChecked = true;
            bool changed = false;
            if (com.SelectedIndex != 0)
            {
                com.SelectionChanged -= com_SelectionChanged;
                com.SelectedIndex = 0;
                com.SelectionChanged += com_SelectionChanged;
                changed = true;
            }
            if (!ftsTimeBlock.IsRealTime)
            {
                // The range's own refresh goes to the first page and reloads.
                ftsTimeBlock.ChangeToReadTime();
                return;
            }
            if (pageSelector.PageIndex != 0)
            {
                pageSelector.PageIndex = 0;
                changed = true;
            }
            if (changed)
            {
                RefreshTaskList();
            }
        }

        private void NewTaskCreated(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The new task shows on the first real-time page of the user's own tasks; from
                // anywhere else the main window goes there.
                if (ftsTimeBlock.IsRealTime && com.SelectedIndex == 0 && pageSelector.PageIndex == 0)
                {
                    RefreshTaskList();
                }
                else
                {
                    (Application.Current.MainWindow as GARLEZO.Renders.Services.App.IMainWnd)?.ShowToTaskListCurrent();
                }
            });
        }

        /// <summary>
        /// A pushed change of a task shown here reloads the page.
        /// </summary>
        private void NotifyController_TaskChanged(object sender, TaskBasicModel e)
        {
            if ((e as NotifyTaskStatusModel)?.Status == 2)
            {
                TaskComplated(e.ID);
            }
            this.Dispatcher.Invoke(() =>
            {
                if (ListVM.Exists(m => m.Id == e.ID))
                {
                    RefreshTaskList();
                }
            });
        }

        /// <summary>
        /// A task completed by push: its completion notice and the download of its frames, as the
        /// settings ask (as the picture client's task list does on completion).
        /// </summary>
        private async void TaskComplated(long id)
        {
            var op = Optional<VideoOptional>.Current.NormalOptionalItem;
            var get = new GetSimpleTaskListItem() { SendData = new List<long>() { id }, IsGnoreWebException = true };
            get.Errored += (s, ee) => { };
            var task = (await get.StartAsync())?.Data?.Find(m => m.ID == id && m.Status == 2);
            if (task == null)
            {
                return;
            }
            if (op.IsRenderComplatedDoNotify)
            {
                GARLEZO.Basic.LocalStorage.AddNotify(new NotifyModel()
                {
                    Type = 1,
                    Content = string.Format(LanguageS.GetConstText("NotifyList.TaskCompleteFormat"), task.ShowId),
                    AddTime = DateTime.Now.GetServerTime(),
                });
            }
            // Skipped as in the picture client: no output, autodownload off at the service, too old,
            // already downloaded (2), or a data center that cannot be reached.
            if (!op.IsAutoDownload || (task.RenderOutputFiles == null && task.renderoutputzipfile == null) || task.autodownload == false
                || !DownloadTaskService.CheckTaskCanDownload(task.CreateTime) || task.Downloaded == 2)
            {
                return;
            }
            if (!ApiBasicItemChooseIpEx.CanDataCenter(task.DataCenter))
            {
                MsgBoxEx.ShowNotify(this, LanguageS.GetConstText("DownloadDataCenterDisabledErrorTitle"), LanguageS.GetConstText("DownloadFrameDataCenterDisabledError"), BoxCategory.Warning, uniqueId: "download frame datacenter disabled");
                return;
            }
            if (!IRenderAppEx.BalanceCheck_CompanySubUserCheckMain(Application.Current))
            {
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("BalanceLess0CannotDownloadMain"));
                return;
            }
            // A recharge just made reaches the service's balance within the wait.
            await System.Threading.Tasks.Task.Delay(2000);
            // The task's frames, as its detail window lists them (a sub-account's through its own
            // request); each done frame with files is downloaded as its download button does.
            var frames = Application.Current.GetApp().CurrentUser.Id == task.owner ? new GetFrameListItem() : new GetSubuserFrameListItem();
            frames.TaskId = id;
            frames.SendData = new DatatablesSenderModel()
            {
                Start = 0,
                Length = Math.Max(task.FrameCount, 1),
                Columns = new List<ColumnModel>() { new ColumnModel() { Data = "rendertaskid", Search = new SearchModel(id.ToString()) } },
            };
            var list = (await frames.StartAsync())?.Data;
            var simple = await DownloadMgr.GetTaskSimpleInfo(id);
            foreach (var f in list ?? new List<FrameListModel>())
            {
                if (f.Status == 5 && f.Files != null && f.Files.Count != 0 && simple != null)
                {
                    DownloadMgr.DoDownloadFrame(new FrameVM() { Id = f.ID, TaskId = id, FrameIndex = f.FrameIndex, DataCenter = f.DataCenter, Server = f.Server, FileList = f.Files }, simple, task.owner);
                }
            }
        }

        #region task list

        private void ShowLoading()
        {
            btnRefresh.IsEnabled = false;
            loading.Show();
        }

        private void HideLoading()
        {
            loading.Hide();
            btnRefresh.IsEnabled = true;
        }

        /// <summary>
        /// Asks for the current page, newest first: the user's tasks (GetTaskListItem) or, with
        /// "子账号任务" chosen, the sub-accounts' tasks (GetSubuserAllTaskListItem), over the chosen
        /// time range; a range of an earlier month asks for the history records.
        /// </summary>
        private async void RefreshTaskList()
        {
            ShowLoading();
            await pageSelector.WaitPageSize();
            var senddata = new DatatablesSenderModel()
            {
                Start = (int)(pageSelector.PageSize * pageSelector.PageIndex),
                Length = (int)pageSelector.PageSize,
                Columns = new List<ColumnModel>()
                {
                    new ColumnModel() { Data = "id", Search = new SearchModel(""), Orderable = true },
                },
                Order = OrderModel.BuildDefaultOrderList(),
            };
            IGetTaskListItem item;
            if (com.SelectedIndex == 1)
            {
                item = new GetSubuserAllTaskListItem();
            }
            else
            {
                item = new GetTaskListItem();
            }
            item.SendData = senddata;
            ftsTimeBlock.FillPageListItem(item, "createtime");
            item.AutoHistory();
            item.Complated += GetTaskListItem_Complated;
            item.Errored += GetTaskListItem_Errored;
            item.Exception += GetTaskListItem_Exception;
            item.Start();
        }

        private void GetTaskListItem_Exception(object sender, ApiExceptionArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                HideLoading();
                MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.NetworkError"));
            });
        }

        private void GetTaskListItem_Errored(object sender, ApiEventArgs<DataTablesResult<List<RenderTaskModel>>> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                HideLoading();
                MsgBoxEx.ShowMsg(this, e.ResultData.GetErrorMsg());
            });
        }

        private void GetTaskListItem_Complated(object sender, ApiEventArgs<DataTablesResult<List<RenderTaskModel>>> e)
        {
            var data = e.ResultData.Data ?? new List<RenderTaskModel>();
            // An empty page after the first (tasks were deleted meanwhile) goes back to the last
            // page that has tasks, or to the first when none are left.
            if (data.Count == 0 && (sender as IPageListItem).SendData.Start != 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (e.ResultData.RecordsFiltered > 0)
                    {
                        pageSelector.ResetLastPage((uint)e.ResultData.RecordsFiltered);
                    }
                    else
                    {
                        pageSelector.ResetFirstPage();
                    }
                });
                return;
            }

            var listvm = new List<RenderTaskVM>();
            var errors = listvm.BuildItem(data, (item, index) => NewRow(item), new RenderTaskVM());

            this.Dispatcher.Invoke(() =>
            {
                // The transfers of the shown tasks keep the rows' transfer state (speed, progress).
                TransferProcessService.ChangeTaskList(listvm);
                pageSelector.Refresh((uint)e.ResultData.RecordsFiltered);
                dvtMain.ItemsSource = ListVM = listvm;
                gvcOwnerName.IsVisibility = sender is GetSubuserAllTaskListItem;
                HideLoading();
                // An open detail window follows its task's new row.
                foreach (var vm in listvm)
                {
                    TaskDetailWnd.Refresh(vm);
                }
            });
            if (errors.Count > 0)
            {
                MsgBoxEx.ShowMsg(this, "数据出错：\n" + string.Join(";", errors) + "\n请联系客服解决", "出错");
            }
        }

        /// <summary>
        /// One row from a task of the list reply.
        /// </summary>
        private static RenderTaskVM NewRow(RenderTaskModel item)
        {
            var props = item.Properties ?? new Dictionary<string, string>();
            string outputFilename = null;
            if (props.TryGetValue("rendoutputfilename", out var output) && !string.IsNullOrEmpty(output))
            {
                outputFilename = Path.GetFileNameWithoutExtension(output);
            }
            string renderTime;
            if (item.IsGpuMode)
            {
                renderTime = item.rendertimemachinetotal.ToTimeSpanText_FromS(1);
            }
            else if (item.ThreadCount == 0)
            {
                renderTime = "-";
            }
            else
            {
                renderTime = item.RenderTimeThreadTotal.ToTimeSpanText_FromS(item.ThreadCount);
            }
            string pluginVersion = null;
            if (item.Plugins != null && item.rendername != null)
            {
                item.Plugins.TryGetValue(item.rendername, out pluginVersion);
            }
            var vm = new RenderTaskVM()
            {
                Id = item.ID,
                ShowId = item.ShowId,
                JobId = item.jobid,
                Server = item.Server,
                Mode = item.Mode,
                Note = item.Note,
                TaskName = item.Name,
                Refunded = item.Refunded,
                Properties = props,
                Plugins = item.Plugins,
                Priority = item.Priority,
                IsNightMode = item.IsNightMode,
                Flags = item.Flags,
                Camera = item.Camera,
                Take = item.Take,
                Layer = item.Layer,
                Owner = item.owner,
                OwnerName = item.OwnerName,
                CompanyId = item.companyid,
                Is360Camera = item.Is360Camera,
                OutputFilename = outputFilename,
                FileList = item.RenderOutputFiles,
                OutputZipFile = item.renderoutputzipfile,
                DownloadFileCount = item.renderoutputzipfile != null ? 1 : (item.RenderOutputFiles?.Count ?? 0),
                CreateTime = item.CreateTime,
                StartTime = item.StartTime,
                PostTime = item.CreateTime.GetDateTime().ToString("MM-dd HH:mm"),
                CompletedTime = item.CompletedTime <= 0 ? "-" : item.CompletedTime.GetDateTime().ToString("MM-dd HH:mm"),
                ComplatedTimeValue = item.CompletedTime,
                DataCenter = item.dcValue,
                Status = item.Status,
                Money = item.NetGross / 100.0,
                SMoney = (item.Gross / 100.0).ToString("F2") + "元",
                RenderCard = item.RealCouponGross,
                RenderTime = renderTime,
                RenderMode = item.IsGpuMode ? "GPU" : "CPU",
                IsGpuRender = item.IsGpuMode,
                UserStopValue = item.UserForceStop,
                UserStopped = item.UserStopped,
                StoppedSaveImage = item.StoppedSaveImage,
                IsFreeMode = item.freemode == 1,
                VipLevel = item.viplevel,
                FrameList = item.FrameList,
                Total = item.FrameCount,
                RenderingCount = item.RenderingChunks,
                SoftName = item.SoftName,
                SoftVersion = item.SoftVersion.ToString(),
                RenderName = item.rendername,
                PluginVersion = pluginVersion,
                renderzipfile = item.RenderZipFile,
                suspendtimes = item.suspendtimes,
            };
            vm.DownloadDir = DownloadMgr.MakeSaveDir(DownloadMgr.Make(item.ID, item.Properties, item.CreateTime, item.CreateDayIndex,
                item.OwnerName, item.owner, item.Name, item.Camera, item.Take, item.Layer, item.ShowId));
            return vm;
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            RefreshTaskList();
        }

        private void pageSelector_PageSelectionChanged(object sender, EventArgs e)
        {
            RefreshTaskList();
        }

        private void com_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires while the XAML is read, before the page can load a list.
            if (this.IsLoaded)
            {
                pageSelector.PageIndex = 0;
                RefreshTaskList();
            }
        }

        #endregion

        #region task actions

        private static RenderTaskVM RowOf(object sender)
        {
            return (sender as FrameworkElement).DataContext as RenderTaskVM;
        }

        private void TaskItem_Errored(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            MsgBoxEx.ShowMsg(this, e.ResultData.GetErrorMsg());
        }

        private void ReloadAfterAction(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            this.Dispatcher.Invoke(RefreshTaskList);
        }

        /// <summary>
        /// The task's frames, parameters, preview and downloads.
        /// </summary>
        private void DetailBtn_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new TaskDetailWnd()
            {
                RenderModel = RowOf(sender),
                Owner = Window.GetWindow(this),
            };
            wnd.ShowDialog();
        }

        private void PauseBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = RowOf(sender);
            var item = new PauseTaskItem()
            {
                SendData = new ResumeModel() { Id = vm.Id },
                DataCenter = vm.DataCenter,
            };
            item.Complated += ReloadAfterAction;
            item.Errored += TaskItem_Errored;
            item.Start();
        }

        private void ResumeBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = RowOf(sender);
            var item = new ResumeTaskItem()
            {
                SendData = new ResumeModel() { Id = vm.Id },
                DataCenter = vm.DataCenter,
            };
            item.Complated += ReloadAfterAction;
            item.Errored += TaskItem_Errored;
            item.Start();
        }

        /// <summary>
        /// Stops the task for good once the user confirms a reason. A task without a render job
        /// yet is stopped by its id alone; else its job is stopped in its data center.
        /// </summary>
        private void StopBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = RowOf(sender);
            var prompt = new TaskStopPromptWnd() { Owner = Window.GetWindow(this) };
            if (prompt.ShowDialog() != true)
            {
                return;
            }
            if (string.IsNullOrEmpty(vm.JobId))
            {
                var item = new DoStopTaskItem_Ali()
                {
                    SendData = new IdModel() { Id = vm.Id },
                    TaskId = vm.Id,
                };
                item.Complated += StopItem_Complated;
                item.Errored += TaskItem_Errored;
                item.Start();
            }
            else
            {
                var item = new DoStopTaskItem()
                {
                    TaskId = vm.Id,
                    DataCenter = vm.DataCenter,
                    Id = vm.Id.ToString(),
                    JobId = vm.JobId,
                };
                item.Complated += StopItem_Complated;
                item.Errored += TaskItem_Errored;
                item.Start();
            }
        }

        private void StopItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // The stopped task's transfers end.
            TransferProcessService.AddStopTaskId((sender as ITaskIdItem).TaskId);
            this.Dispatcher.Invoke(RefreshTaskList);
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = RowOf(sender);
            MsgBoxEx.ShowMsg(this, LanguageS.GetConstText("TaskList.DelTaskAspTip"), "", new List<MsgHandler>() {
                new MsgHandler(LanguageS.GetConstText("MsgBox.Ok"), () =>
                {
                    var item = new DelTaskItem();
                    // A task of an earlier month is deleted on that month's address.
                    item.Url += ftsTimeBlock.UrlSub == "d5" ? "" : ftsTimeBlock.UrlSub;
                    item.Id = vm.Id.ToString();
                    item.ShowId = vm.ShowId;
                    item.Complated += DelTaskItem_Complated;
                    item.Errored += TaskItem_Errored;
                    item.Start();
                }),
                new MsgHandler(LanguageS.GetConstText("MsgBox.Cancel"), null)
            });
        }

        private void DelTaskItem_Complated(object sender, ApiEventArgs<ApiResultBasic> e)
        {
            // None of the deleted task's uploads or downloads goes on.
            long id = long.Parse((sender as DelTaskItem).Id);
            TransferProcessService.AddDeleteTaskId(id);
            TransferItemBase.RemoveTransferTaskFromId(id);
            this.Dispatcher.Invoke(RefreshTaskList);
        }

        /// <summary>
        /// Sends the priority typed in the row's box (the button's Tag).
        /// </summary>
        private void PriorityBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = RowOf(sender);
            var box = (sender as Button).Tag as TextBox;
            if (!int.TryParse(box.Text, out var priority))
            {
                MsgBoxEx.ShowMsg(this, "优先级请填写整数");
                return;
            }
            var item = new SetTaskPriorityItem()
            {
                SendData = new SetTaskPriorityModel() { ID = vm.Id, JobID = vm.JobId, Priority = priority },
                DataCenter = vm.DataCenter,
            };
            item.Complated += (s, ee) => this.Dispatcher.Invoke(() => vm.Priority = priority);
            item.Errored += TaskItem_Errored;
            item.Start();
        }

        private void SetDownloadedBtn_Click(object sender, RoutedEventArgs e)
        {
            var vm = RowOf(sender);
            var item = new SetTaskDownloadedItem()
            {
                SendData = new List<long>() { vm.Id },
            };
            item.Complated += (s, ee) => MsgBoxEx.ShowMsg(this, "任务" + vm.ShowId + "已标为已下载");
            item.Errored += TaskItem_Errored;
            item.Start();
        }

        #endregion
    }
}
