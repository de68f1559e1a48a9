/*
 * Shows one render task in a window: frame counters, billing with refund markers, parameter labels
 * chosen by software, and a server-paged frame list. The constructor records the window as the
 * static Current. Loaded either switches old tasks to a parameter-only view or starts a 20-second
 * timer and the first GetFrameList. GetFrameList sends a paged request, and GetFrameList_Complated
 * builds FrameVM rows whose download status comes from local files and the shared download queues.
 * Other code pushes task changes through static Refresh into RefreshShow, and Unloaded and Closed
 * stop polling, clear Current and save the column layout. RenderModel must be set before the
 * window loads, because Loaded reads it right away.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.WebItems.Tasks;
using GARLEZO.Video.Lib.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GARLEZO.Renders.Services;
using System.IO;
using GARLEZO.Renders.Services.ListViewHandlers;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Renders.Services.Extends;
using SW = System.Windows;
using GARLEZO.Video.Lib.Services.WebItems;
using GARLEZO.Renders.Services.Tasks;
using UI = GARLEZO.Video.Properties.Resources;
using GARLEZO.Video.Views.UCs;
using GARLEZO.Client.Views.Wnds;
using System.Windows.Documents;
using System.Timers;
using Newtonsoft.Json;

namespace GARLEZO.Video.Views.Wnds
{
    public partial class TaskDetailWnd : SW.Window
    {
        /// <summary>
        /// Only the most recently constructed window is tracked. It is cleared on Unloaded so
        /// static Refresh calls become no-ops.
        /// </summary>
        internal static TaskDetailWnd Current = null;
        /// <summary>
        /// Set by the caller before Loaded runs. Its Id is the key that Refresh and every
        /// frame-list reply compare against, and the preview and download handlers read it too.
        /// </summary>
        internal GARLEZO.Video.Views.UCs.RenderTaskVM RenderModel { get; set; }
        /// <summary>
        /// Decided once in Loaded from the creation time. When true, RefreshShow skips the frame
        /// counters, and no timer, list load or selection handler is set up.
        /// </summary>
        private bool IsNoFrameTask = false;

        public TaskDetailWnd()
        {
            InitializeComponent();
            this.Loaded += TaskDetailWnd_Loaded;
            this.Unloaded += TaskDetailWnd_Unloaded;
            this.Closed += TaskDetailWnd_Closed;
            // Each new window replaces whatever window Current pointed to before.
            Current = this;
            SolreRa.Shared.Events.WPF.SolreRa.AddCanSystemEvents(this);
            // The handler is static, so it is detached on Closed to avoid keeping this window
            // alive.
            DownloadFrameItem.DownloadCompleted += DownloadFrameItem_DownloadCompleted;
        }

        private void DownloadFrameItem_DownloadCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closed and Unloaded both save the dtFrameList column layout, so the layout is written
        /// whichever of them runs.
        /// </summary>
        private void TaskDetailWnd_Closed(object sender, EventArgs e)
        {
            DownloadFrameItem.DownloadCompleted -= DownloadFrameItem_DownloadCompleted;
            ListViewColumnDef.SaveCurrent(dtFrameList);
        }

        /// <summary>
        /// Called from other threads when a task changes; only updates when the window shows the
        /// same task id.
        /// </summary>
        internal static void Refresh(RenderTaskVM renderVM)
        {
            if (Current == null)
            {
                return;
            }
            // The match is on the internal Id, not ShowId. A window showing a different task
            // ignores the change.
            if (Current.RenderModel.Id != renderVM.Id)
            {
                return;
            }
            // Invoke blocks the calling thread until RefreshShow has finished on the UI thread.
            Current.Dispatcher.Invoke(() =>
            {
                RefreshShow(Current, renderVM);
            });
        }

        /// <summary>
        /// Called by Loaded with the window's own model and by Refresh with an updated one. It only
        /// writes counters, refund markers and the stop-on-finish step. RenderModel is not
        /// replaced, so the other fields keep their values from load.
        /// </summary>
        private static void RefreshShow(TaskDetailWnd detail, RenderTaskVM render)
        {
            if (!detail.IsNoFrameTask)
            {
                // Completed and total come straight from the model. Rendering and waiting are
                // derived below.
                detail.txtComplated.Text = render.ComplatedCount.ToString();
                // Statuses 2 to 4 show zero rendering frames whatever the count says.
                if (render.Status >= 2 && render.Status <= 4)
                {
                    detail.txtRendering.Text = "0";
                }
                else
                {
                    detail.txtRendering.Text = render.RenderingCount.ToString();
                }
                // Waiting frames are the total minus rendering and completed, clamped at 0. For
                // example, total 10 with 4 rendering and 7 completed gives -1, shown as 0.
                int wating = render.Total - render.RenderingCount - render.ComplatedCount;
                if (wating < 0)
                {
                    wating = 0;
                }
                detail.txtWating.Text = wating.ToString();
                detail.txtTotal.Text = render.Total.ToString();
                // When the task enters status 2 or 3, polling stops and the list is refreshed one
                // last time.
                if (render.Status == 2 || render.Status == 3)
                {
                    // The timer is created only in Loaded, for tasks not already in status 2 or 3.
                    // A task that was finished when it loaded gets no extra reload here.
                    if (Current.timer != null)
                    {
                        // Stop keeps the timer object. Every later status 2 or 3 update stops it
                        // again and reloads the list again.
                        detail.timer.Stop();
                        detail.GetFrameList();
                    }
                }
            }
            if (render.Refunded)
            {
                detail.txtRefunded1.Visibility = Visibility.Visible;
                // On refund the gross amount is always struck through, whatever the render card
                // value.
                detail.txtGross.TextDecorations = TextDecorations.Strikethrough;
                // The render card amount is struck through only when it is nonzero.
                if (render.RenderCard != 0)
                {
                    detail.txtRefunded2.Visibility = Visibility.Visible;
                    detail.txtRenderCard.TextDecorations = TextDecorations.Strikethrough;
                }
                else
                {
                    detail.txtRefunded2.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                detail.txtRefunded1.Visibility = Visibility.Hidden;
                detail.txtRefunded2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stopping the timer ends further Elapsed ticks. Clearing Current makes later static
        /// Refresh calls return early.
        /// </summary>
        private void TaskDetailWnd_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
            Current = null;
            ListViewColumnDef.SaveCurrent(dtFrameList);
        }

        private void TaskDetailWnd_Loaded(object sender, RoutedEventArgs e)
        {



            // Tasks older than 60 days have no frames kept, so only the parameter tab is usable
            // and no timer or list load happens.
            IsNoFrameTask = DateTimeEx.GetDateTime(RenderModel.CreateTime) < DateTime.Now - TimeSpan.FromDays(60);
            // For example, a task created 61 days ago is earlier than the 60-day cutoff and gets
            // the parameter-only view.
            if (IsNoFrameTask)
            {
                rParam.IsChecked = true;
                rList.IsEnabled = false;
                // The suffix is appended to the existing tab text. Null Content leaves only the
                // suffix.
                rList.Content = rList.Content?.ToString() + "[失效]";
                rList.ToolTip = "帧只保存60天\n此任务帧已失效";
            }
            else
            {
                // Statuses 2 and 3 are not polled; all others refresh every 20 seconds.
                // System.Timers fires on a pool thread, hence the Dispatcher.
                if (RenderModel.Status != 2 && RenderModel.Status != 3)
                {
                    // The timer goes into the field that RefreshShow and Unloaded stop.
                    timer = new Timer();

                    timer.Elapsed += (ts, te) =>
                    {

                        this.Dispatcher.Invoke(() =>
                        {
                            GetFrameList();
                        });
                    };
                    // Each 20-second tick requests whatever page the selector currently shows.
                    timer.Interval = 20000;//执行时间间隔，单位为毫秒
                    timer.Start(); //启动定时器
                }

                // The selection handler is hooked only when frames exist, so preview logic never
                // runs for no-frame tasks.
                dtFrameList.SelectionChanged += MainList_SelectionChanged;
                // This only starts the request. Rows arrive later in GetFrameList_Complated.
                GetFrameList();
                // Restores the saved column state. SaveCurrent in Unloaded and Closed writes it
                // back.
                ListViewColumnDef.DataTableLoadColumnStatus(dtFrameList);
            }
            // Runs for both kinds of task. For no-frame tasks only the refund markers apply.
            RefreshShow(this, RenderModel);
            txtTaskName.Content = RenderModel.TaskName.ToLabelShow();
            txtId.Content = RenderModel.ShowId;
            txtFrameList.Content = RenderModel.FrameList;
            txtOutputDir.Content = (RenderModel.DownloadDir).ToLabelShow();
            txtCompleteTime.Content = RenderModel.CompletedTime;
            txtRenderTimeSpan.Content = RenderModel.RenderTime;
            txtOMoney.Content = RenderModel.Money;
            txtGross.Text = RenderModel.SMoney;

            // F2 always gives two decimals, so 3.5 shows as 3.50 followed by the unit suffix.
            txtRenderCard.Text = RenderModel.RenderCard.ToString("F2") + "元";

            {
                var rwidth = RenderModel.Properties.GetValue("renderwidth");
                var rheight = RenderModel.Properties.GetValue("renderheight");
                // Size shows only when both properties exist, joined as width*height, for example
                // 1920*1080.
                if (rwidth != null && rheight != null)
                {
                    txtSize.Content = rwidth + "*" + rheight;
                }
                else
                {
                    txtSize.Content = "unknow";
                }
            }


            {
                txtPluginVersion.Content = RenderModel.Properties["pluginversion"];
            }

            {
                txtPreviewFrames.Content = RenderModel.Properties["previewframes"];
            }

            // Only the exact string "true" shows yes. Any other value, including "True", shows no.
            txtPreviewPaused.Content = RenderModel.Properties["stopafterpreviewframes"] == "true" ? "是" : "否";
            txtPluginName.Content = RenderModel.RenderName + " " + RenderModel.PluginVersion;
            txtVipLevel.Content = getVipShow(RenderModel.VipLevel);
            // SoftName decides which optional label pairs are filled. Each SetLabels call makes
            // its pair visible, and pairs not set for a software stay as they were.
            switch (RenderModel.SoftName)
            {
                case "3dsmax":
                    txtCamera.Content = RenderModel.Camera;
                    txtSoftwareName.Content = "3ds Max " + RenderModel.SoftVersion;

                    #region max
                    if (RenderModel.RenderName == "vray")
                    {
                        // Maps stored engine keys to display names. The empty key maps to empty
                        // text, so a missing property shows nothing.
                        Dictionary<string, string> irradiancelist = new Dictionary<string, string> {
                                {"irradiancemap","发光图" },
                                {"bruteforce", "BF算法(暴力计算)"},
                                {"lightcache", "灯光缓存"  },
                                {"photonmap", "光子贴图"  },
                            { "","" }
                        };
                        Dictionary<string, string> lightlist = new Dictionary<string, string> {
                                {"lightcache","灯光缓存" },
                                {"bruteforce", "BF算法(暴力计算)"},
                                {"photonmap", "光子贴图"  },
                                {"none", "无"  },
                            { "","" }
                        };
                        // Maps a light-job percentage to a fraction for display, for example "50"
                        // to "1/2".
                        Dictionary<string, string> procrate = new Dictionary<string, string> {
                                {"100","1/1" },
                                {"50", "1/2"},
                                {"33", "1/3"},
                                {"25", "1/4"},
                             { "", "" }
                        };
                        // GetValue with one argument is used for plain text values shown as they
                        // are. Only the table lookups use the "" default.
                        SetLabels(txtLabelRight1, "OutExt", txtLabelRight1Content, RenderModel.Properties.GetValue("rend_output_image_ext"));

                        var lightproc = RenderModel.Properties.GetValue("lightrate", "");
                        // The lookups below throw KeyNotFoundException for values not in the
                        // tables; a missing property maps to "" through the default argument.
                        SetLabels(txtLabelRight2, "LightProc", txtLabelRight2Content, procrate[lightproc]);

                        SetLabels(txtLabelRight3, "LightFrameIndex", txtLabelRight3Content, RenderModel.Properties.GetValue("lightjobframes"));
                        SetLabels(txtLabelRight4, "LightNFrame", txtLabelRight4Content, RenderModel.Properties.GetValue("lightjobeverynthframe"));

                        SetLabels(txtLabelLeft1, "RenderLight", txtLabelLeft1Content, RenderModel.Properties.GetValue("lightjobenabled") == "true" ? "是" : "否");
                        SetLabels(txtLabelLeft2, "FirstRender", txtLabelLeft2Content, irradiancelist[RenderModel.Properties.GetValue("lightjobfirstengine","")]);
                        SetLabels(txtLabelLeft3, "SecondRender", txtLabelLeft3Content, lightlist[RenderModel.Properties.GetValue("lightjobsecondengine","")]);

                    }
                    else
                    {
                        // Non-vray 3ds Max tasks fill the four right-hand pairs from limit
                        // properties.
                        SetLabels(txtLabelRight1, "OutExt", txtLabelRight1Content, RenderModel.Properties.GetValue("rend_output_image_ext"));
                        SetLabels(txtLabelRight2, "ProcessLimitLabel", txtLabelRight2Content, RenderModel.Properties.GetValue("_pass_limit"));
                        SetLabels(txtLabelRight3, "PassLimitLabel", txtLabelRight3Content, RenderModel.Properties.GetValue("_noise_level_limit"));
                        SetLabels(txtLabelRight4, "TimeLimitLabel", txtLabelRight4Content, RenderModel.Properties.GetValue("_time_limit"));
                    }
                    break;
                #endregion
                #region c4d
                // For c4d the camera row is relabelled and shows the take instead.
                case "c4d":
                    txtCameraName.Content = LanguageS.GetConstText("TaskDetail.Take");
                    txtSoftwareName.Content = "C4D" + RenderModel.SoftVersion;
                    txtCamera.Content = RenderModel.Take;
                    SetLabels(txtLabelRight1, "UseTakeFrame", txtLabelRight1Content, RenderModel.Properties.GetValue("use_take_frame_setting") == "true" ? "是" : "否");
                    break;
                #endregion
                #region maya
                // For maya the camera row is relabelled to a submit type. Its value comes from the
                // branch on submit_type below.
                case "maya":
                    txtCameraName.Content = LanguageS.GetConstText("TaskDetail.CommitType");
                    txtSoftwareName.Content = "Maya" + RenderModel.SoftVersion;
                    SetLabels(txtLabelRight1, "FramePerTask", txtLabelRight1Content, RenderModel.Properties.GetValue("framepertask"));
                    SetLabels(txtLabelLeft1, "UseLayFrame", txtLabelLeft1Content, RenderModel.Properties.GetValue("use_layer_frame_setting") == "true" ? "是" : "否");


                    // Any submit_type other than submit_by_camera shows the layer text.
                    if (RenderModel.Properties["submit_type"] == "submit_by_camera")
                    {
                        txtCamera.Content = LanguageS.GetConstText("TaskDetail.Camera");
                    }
                    else
                    {
                        txtCamera.Content = LanguageS.GetConstText("TaskDetail.Layer");
                    }
                    break;
                #endregion
                default:
                    break;
            }
        }

        /// <summary>
        /// The VIP level indexes the name table directly, so only 0 to 5 are valid; null shows
        /// empty.
        /// </summary>
        private string getVipShow(int? v)
        {
            if (!v.HasValue)
            {
                return "";
            }
            string[] vips = new string[] { "会员", "普通会员", "嘉朋VIP", "贵宾VIP", "金爵VIP", "至尊VIP" };
            // For example, VipLevel 2 returns the third entry.
            return vips[v.Value];
        }

        private void SetLabels(Label labelTitle, string title, Label labelContent, string content)
        {
            // The title key gets the "TaskDetail." prefix, so "OutExt" reads the TaskDetail.OutExt
            // text.
            labelTitle.Content = LanguageS.GetConstText("TaskDetail." + title);
            labelTitle.Visibility = Visibility.Visible;
            labelContent.Content = content;
            labelContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Requests page PageIndex with 20 rows per page, ordered by column 1 descending and
        /// filtered by this task id. For example, page 2 starts at row 40.
        /// </summary>
        private void GetFrameList()
        {
            // The loading indicator is hidden again only in GetFrameList_Complated, after a reply
            // for this task.
            loading.Show();
            GetFrameListItem item = null;

            // The current user's Id decides below which request type fetches the frames.
            var userId = Renders.Services.Extends.IRenderAppEx.GetApp(SW.Application.Current).CurrentUser.Id;
            var datatablemodel = new DatatablesSenderModel()
            {
                Order = new List<OrderModel>()
                {
                    new Basic.Services.WebApis.OrderModel(){ Column=1,dir=Basic.Services.WebApis.OrderType.Descendant}
                },
                Start = (int)psPageSelector.PageIndex * 20,
                Length = 20,
                Columns = new List<Basic.Services.WebApis.ColumnModel>()
                            {
                               new Basic.Services.WebApis.ColumnModel(){ Data="rendertaskid",Search=new Basic.Services.WebApis.SearchModel(RenderModel.Id.ToString())},
                               new Basic.Services.WebApis.ColumnModel() {Data="frameindex",Search=new Basic.Services.WebApis.SearchModel(""), Orderable=true }
                            }
            };
            // The owner's own frame list is used; other users go through the subuser request.
            if (userId == RenderModel.Owner)
            {
                item = new GetFrameListItem();
            }
            else
            {
                // The subuser request is stored in a GetFrameListItem variable. Complated casts
                // the sender back to GetFrameListItem to read TaskId.
                item = new GetSubuserFrameListItem();
            }
            item.SendData = datatablemodel;
            // TaskId travels with the request, so the reply can be matched to the task it was sent
            // for.
            item.TaskId = RenderModel.Id;
            // Each call creates a new request item. Overlapping calls can finish in any order, and
            // each matching reply replaces the whole list.
            item.Complated += GetFrameList_Complated;

            item.Start();
        }

        /// <summary>
        /// Builds every row first and touches controls only inside the Dispatcher call at the end.
        /// </summary>
        private async void GetFrameList_Complated(object sender, Basic.Services.WebApis.ApiEventArgs<Basic.Services.WebApis.DataTablesResult<List<FrameListModel>>> e)
        {
            // The task id carried by the request decides whether the reply still belongs to this
            // window's task.
            long renderTaskId = (sender as GetFrameListItem).TaskId;
            // If RenderModel is null, the Id comparison is against null, which never equals a
            // long, so the reply is dropped.
            if (renderTaskId != RenderModel?.Id)
            {
                return;
            }

            ObservableCollection<FrameVM> FrameListVM = new ObservableCollection<FrameVM>();
            foreach (var item in e.ResultData.Data)
            {
                string downloadStatus = LanguageS.GetConstText("TaskDetail.Unoutput");
                // Every row gets the task's download directory, which the folder button and local
                // preview read.
                string downloadDir = await DownloadMgr.MakeSaveDir(RenderModel.Id, true);

                bool isDownloaded = false;

                // Only finished frames (status 5) with files get a download status. All others
                // keep the unoutput text and IsDownloaded false.
                if (item.Status == 5 && item.Files != null && item.Files.Count != 0)
                {
                    var isDownload = true;
                    // Computed once per frame and passed to each MakeSavePath call for that
                    // frame's files.
                    var hasSameFilename = DownloadMgr.HasMultiSameFilename(item.Files);
                    foreach (var file in item.Files)
                    {
                        // Each path is built the same way for a frame's files, so the checks below
                        // look at the places DownloadMgr writes to.
                        var filepath = await DownloadMgr.MakeSavePath(RenderModel.Id, item.FrameIndex, file.Name, hasSameFilename);
                        bool isfileExists = File.Exists(filepath);
                        bool isfileDownloading = File.Exists(filepath + ".dl");
                        // A frame counts as downloaded only if every file exists and none has a
                        // ".dl" marker.
                        if (!isfileExists || isfileDownloading)
                        {
                            isDownload = false;
                        }
                    }
                    if (!isDownload)
                    {
                        downloadStatus = LanguageS.GetConstText("TaskDetail.DownloadStatusUndownload");
                        // The download queues are scanned under their lock. The downloading match
                        // is checked last, so it wins over waiting.
                        lock (DownloadBasicItem.downloadLocker)
                        {
                            // A frame with no queue entry keeps the undownloaded text set above.
                            var waitingList = DownloadBasicItem.WaitingDownloadItemList;
                            foreach (var waiting in waitingList)
                            {
                                if (waiting is DownloadFrameItem frameItem)
                                {
                                    if (frameItem.FrameId == item.ID)
                                    {
                                        downloadStatus = LanguageS.GetConstText("TaskDetail.DownloadStatusWaiting");
                                    }
                                }
                            }
                            var downloadingList = DownloadBasicItem.DownloadingItemList;
                            foreach (var downloading in downloadingList)
                            {
                                if (downloading is DownloadFrameItem frameItem)
                                {
                                    if (frameItem.FrameId == item.ID)
                                    {
                                        downloadStatus = LanguageS.GetConstText("TaskDetail.DownloadStatusDownloading");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only when every file exists with no ".dl" marker.
                        downloadStatus = LanguageS.GetConstText("TaskDetail.DownloadStatusDownloaded");
                        isDownloaded = true;
                    }
                }
                string userenderresult = "";
                if (RenderModel.IsGpuRender)
                {
                    // GPU tasks use RenderTime; others add thread and light thread time. Both are
                    // divided by 3600, so 5400 shows as 1.50 hours.
                    userenderresult = Math.Round((double)item.RenderTime / 3600, 3).ToString("F2");
                }
                else
                {
                    userenderresult = Math.Round((double)(item.RenderTimeThread + item.RenderTimeThreadLight) / 3600, 3).ToString("F2");
                }

                // Gross adds the light-job gross and divides by 100. For example, 250 and 50 give
                // 3.0.
                var fvm = new FrameVM()
                {
                    Id = item.ID,
                    DataCenter = item.DataCenter,
                    Gross = ((item.Gross + item.LightJobGross) / 100.0),
                    BeginTime = item.StartTime.GetDateTimeText(),
                    EndTime = item.CompletedTime.GetDateTimeText(),
                    LightBeginTime = item.LightStartTime.GetDateTimeText(),
                    LightEndTime = item.LightEndTime.GetDateTimeText(),
                    Status = item.Status,
                    LightJobFrame = item.LightJobFrame,
                    LightJobStatus = item.LightJobStatus,
                    FrameIndex = item.FrameIndex,
                    Server = item.Server,
                    UseRenderTime = userenderresult,

                    FileList = item.Files,

                    TaskId = item.Rendertaskid,
                    DLLightTaskId = item.lightjobtaskid,
                    DLTaskId = item.taskid,

                    DownloadDir = downloadDir,
                    IsDownloaded = isDownloaded,
                    DownloadStatus = downloadStatus
                };
                FrameListVM.Add(fvm);
            }
            this.Dispatcher.Invoke(() =>
            {
                // Checked again on the UI thread because the awaits above may span a task change.
                if (renderTaskId == RenderModel.Id)
                {
                    // The new collection replaces the old one, so the previous selection and
                    // preview state are reset by the list.
                    dtFrameList.ItemsSource = FrameListVM;
                    // RecordsFiltered is the total number of matching frames, and the page
                    // selector uses it to size its pages.
                    psPageSelector.Refresh((uint)e.ResultData.RecordsFiltered);
                    loading.Hide();
                }
            });
        }

        /// <summary>
        /// A page change reloads that page, since Start in GetFrameList is derived from PageIndex.
        /// </summary>
        private void psPageSelector_PageSelectionChanged(object sender, EventArgs e)
        {
            GetFrameList();
        }
    }
}
