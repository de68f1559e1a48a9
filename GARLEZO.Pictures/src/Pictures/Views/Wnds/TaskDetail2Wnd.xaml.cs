/*
 * Fills a WPF detail window for one render task from the TaskVM that the caller assigns to
 * TaskModel before the window loads. On Loaded it writes fixed cells such as name, id, camera,
 * size, mode and money, then adds renderer-specific rows to two DetailView pages, taskbaseinfo and
 * taskbaseinfo2. It reads those rows as strings from the task's Properties through GetProperty and
 * GetPropertyBool, and the paging handlers swap which page is visible. A comma-separated "log"
 * property becomes the warns list, which PluginWarningShow turns into numbered messages through a
 * static code table built on first use. Frame rows are fetched once, on the first block radio
 * click, by an API request whose completion is marshalled back to the UI thread.
 */
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Renders.WebItems.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static System.MsgBoxEx;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Pictures.Models.RenderInfos.Downloads;
using System.IO.Compression;
using GARLEZO.Pictures.Models.RenderInfos.Downloads.Newest;
using GARLEZO.Pictures.ManagerData;
using GARLEZO.Basic.Services;
using GARLEZO.Pictures.Models.RenderInfos;

namespace GARLEZO.Pictures.Views.Wnds
{

    public partial class TaskDetail2Wnd : Window
    {
        /// <summary>
        /// Set on the first BlockRadioBtn_Click and never cleared, so the frame list is requested
        /// at most once per window instance.
        /// </summary>
        private bool loadBlocks;

        /// <summary>
        /// Must be assigned before the window loads, because TaskDetail2Wnd_Loaded and every
        /// handler dereference it without a null check.
        /// </summary>
        internal GARLEZO.Pictures.Views.UCs.TaskVM TaskModel { get; set; }

        public TaskDetail2Wnd()
        {
            InitializeComponent();

            this.Loaded += TaskDetail2Wnd_Loaded;
        }

        /// <summary>
        /// Runs once when the window loads and builds the whole display in order: header cells, the
        /// mode cell, money cells, renderer-specific rows, the special re-render row, and the
        /// bottom "others" list. The layout of both pages is refreshed only after all items have
        /// been added.
        /// </summary>
        private void TaskDetail2Wnd_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = string.Format(LanguageS.GetConstText("TaskDetail.TitleFormat"), this.TaskModel.TaskName);
            var MoneyUnit = LanguageS.GetConstText("TaskDetail.MoneyUnit");
            // When "log" is missing, GetProperty returns an empty string, so warns becomes an
            // empty list rather than null. Empty entries are dropped, so "3,,7" gives ["3", "7"].
            this.warns = GetProperty("log")?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)?.ToList();

            // The new-plugin marker is shown only when pluginType is exactly "1"; any other value
            // or a missing key leaves its default visibility.
            if (this.TaskModel.Properties.TryGetValue("pluginType", out var ptype) && ptype == "1")
            {
                this.pluginNew.Visibility = Visibility.Visible;
            }
            this.mini.Content = TaskModel.IsMini ? "是" : "否";
            // Collapsed for every task here; only the mode 6 branch below makes it visible again.
            this.cbBlocks.Visibility = Visibility.Collapsed;
            this.taskname.Content = TaskModel.TaskName.ToLabelShow();
            taskid.Content = this.TaskModel.ShowId;
            // An empty FrameList and the value "0" both hide the frame cell; any other text is
            // shown as is.
            if (!string.IsNullOrEmpty(this.TaskModel.FrameList))
            {
                if (this.TaskModel.FrameList == "0")
                {
                    frameList.Visibility = Visibility.Collapsed;
                }
                else
                {
                    frameList.Content = this.TaskModel.FrameList;
                }
            }
            else
            {
                frameList.Visibility = Visibility.Collapsed;
            }
            taskid.OwnerName = this.TaskModel.OwnerName;
            renderext.Content = Path.GetExtension(this.TaskModel.renderoutputfilename);
            camara.Content = string.IsNullOrEmpty(TaskModel.Camera) ? LanguageS.GetConstText("TaskDetail.NoCarmera") : TaskModel.Camera.ToLabelShow();
            // A RenderName that is not one of these keys shows as given. An empty renderer
            // name shows as "unkown".
            var map = new Dictionary<string, string>()
            {
                {"vray", "VRay" },
                {"corona","Corona" },
                { "fstorm","FStorm Render" },
                {"", "unkown" }
            };
            // The plugin version is looked up by renderer name; if there is no entry, an empty
            // string goes at the end of the software line.
            var pVersion =TaskModel.Plugins.ContainsKey(TaskModel.RenderName) ? TaskModel.Plugins[TaskModel.RenderName] : "";
            // Renderer keys found in map are replaced by their display text, and any other
            // RenderName is shown unchanged. The line joins the fixed prefix, SoftVersion, that
            // name and pVersion, separated by spaces.
            this.softconfig.Content = $"3ds Max {this.TaskModel.SoftVersion} {(map.TryGetValue(TaskModel.RenderName, out var rName) ? rName : TaskModel.RenderName)} {pVersion}";
            // The size shows as "width*height" only when both values are present; if either is
            // null, the unrecorded text is shown instead.
            if (TaskModel.RenderHeight != null && TaskModel.RenderWidth != null)
                this.rendersize.Content = TaskModel.RenderWidth + "*" + TaskModel.RenderHeight;
            else
                this.rendersize.Content = LanguageS.GetConstText("TaskDetail.Unrecord");
            // The mode checks come before the status check, so modes 8 to 11, 13, 15, 5 and 6 get
            // fixed texts whatever the task status is. Each of modes 8 to 11 maps to one fixed
            // card-count string under the GPU title.
            if (TaskModel.Mode >= 8 && TaskModel.Mode <= 11)//GPU调度
            {
                mode.Title = LanguageS.GetConstText("TaskDetail.GpuLabel");
                switch (TaskModel.Mode)
                {
                    case 8:
                        mode.Content = "1080 * 2";
                        break;

                    case 9:
                        mode.Content = "1080 * 8";
                        break;

                    case 10:
                        mode.Content = "3060 * 8";
                        break;

                    case 11:
                        mode.Content = "3090 * 8";
                        break;
                }
            }
            else if (TaskModel.Mode == 13)
            {
                mode.Title = LanguageS.GetConstText("TaskDetail.GpuLabel");
                mode.Content = "暴风鹰";
            }
            else if (TaskModel.Mode == 15)
            {
                mode.Title = "模式";
                mode.Content = "夜鹰渲";
                // Only mode 15 hides the render time cell.
                rendertime.Visibility = Visibility.Collapsed;
            }
            else if (TaskModel.Mode == 5)
            {
                mode.Title = "线程数";
                mode.Content = "480";
            }
            else if (TaskModel.Mode == 6)
            {
                mode.Title = "线程数";
                mode.Content = "960";
                // Mode 6 is the only case that shows the block radio button, which is what lets
                // BlockRadioBtn_Click load the frame list.
                cbBlocks.Visibility = Visibility.Visible;
            }
            else if (TaskModel.Status == WebItems.Tasks.Enums.RenderTaskStatus.Rendering ||
                     TaskModel.Status == WebItems.Tasks.Enums.RenderTaskStatus.Completed)
            {
                mode.Title = LanguageS.GetConstText("TaskDetail.ThreadCount");

                // Mode 2 with the "vray" or "corona" renderer shows "48". The "fstorm" renderer
                // switches to the GPU title. Everything else shows ThreadCount, except that 64 is
                // displayed as "48".
                if (TaskModel.Mode == 2 && (TaskModel.RenderName == "vray" || TaskModel.RenderName == "corona"))
                {
                    mode.Content = "48";
                }
                else if (TaskModel.RenderName == "fstorm")
                {
                    mode.Title = LanguageS.GetConstText("TaskDetail.GpuLabel");
                    mode.Content = "1080 * 2";
                }
                else
                    mode.Content = TaskModel.ThreadCount == 64 ? "48" : TaskModel.ThreadCount.ToString();
            }
            else
            {
                mode.Title = LanguageS.GetConstText("TaskDetail.ThreadCount");
                mode.Content = "未开始";
            }
            this.rendertime.Content = TaskModel.RenderTime;
            this.completetime.Content = TaskModel.CompletedTime;
            this.smoney.Content = TaskModel.SMoney;
            this.viplevel.Content = getVipShow(TaskModel.VipLevel);
            this.viplevel.Url = "http://www.render-service.example/price-picture.html";
            // NaN marks a missing amount and shows the no-value text; otherwise the amount has two
            // decimals plus the unit, so 12.5 becomes "12.50" followed by MoneyUnit.
            this.omoney.Content = !double.IsNaN(TaskModel.OMoney) ? TaskModel.OMoney.ToString("F2") + MoneyUnit : LanguageS.GetConstText("TaskDetail.NoHas");
            this.smoney.Mian = this.TaskModel.IsLabel_Mian;
            this.smoney.FreeCoupon = this.TaskModel.IsLabel_FreeCoupon;
            this.smoney.Jian = this.TaskModel.IsLabel_Jian;

            // A refund marks both money cells as refunded and replaces the coupon amount with the
            // refunded text, so RenderCard is not shown in that case.
            if (TaskModel.Refunded)
            {
                this.smoney.IsRefunded = true;
                this.rendercoupon.IsRefunded = true;
                this.rendercoupon.Content = LanguageS.GetConstText("App.Refunded");
            }
            else
            {
                this.rendercoupon.Content = TaskModel.RenderCard.ToString("F2") + MoneyUnit;
            }
            #region 部分子插件信息

            bool hasPsd = false;
            // sPsd starts as "是" or "否". hasPsd receives the parsed flag, and only when it is true
            // do the bit depth (for example " [16位]") and the no-frames suffix get appended.
            var sPsd = GetPropertyBool("use_compsitePSD", ref hasPsd);
            if (hasPsd)
            {
                string bit = GetProperty("use_PSD_bit");
                if (!string.IsNullOrEmpty(bit)) sPsd += " [" + bit + "位]";
                if (GetProperty("no_frames") == "true") sPsd += " 不下载成图";
            }

            // Built once here and added to taskbaseinfo2 by AddPSDItem only inside the three
            // renderer branches, so tasks with any other RenderName never show it.
            DetailItem diPSD = new DetailItem()
            {
                Title = "合成PSD",
                Content = sPsd
            };

            // Each known renderer adds its own rows to the first page and channel, PSD, separator,
            // time-limit and mode rows to the second page. Any other RenderName adds nothing here.
            switch (TaskModel.RenderName)
            {
                case "vray": //vray

                    // The ref flags are filled by GetPropertyBool, so hasLight is only meaningful
                    // after the item below has been created.
                    bool hasLight = false;
                    bool hasAOChannel = false;
                    this.taskbaseinfo.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.HasLightLabel"),
                        Content = GetPropertyBool("lightjobenabled", ref hasLight)
                    });
                    if (hasLight)
                    {
                        // A missing "lightrate" property comes back from GetProperty as "", which
                        // the empty-key entry maps to an empty cell. The same pattern is used in
                        // the two engine maps below.
                        var lightRateMap = new Dictionary<string, string>()
                        {
                            { "100","1/1" },
                            { "50", "1/2"},
                            { "33","1/3" },
                            { "25","1/4"},
                            { "","" }
                        };
                        this.taskbaseinfo.Items.Add(new DetailItem()
                        {
                            Title = LanguageS.GetConstText("TaskDetail.LightProcLabel"),
                            Content = lightRateMap[GetProperty("lightrate")]
                        });
                        var firstEngineMap = new Dictionary<string, string>()
                        {
                            {"irradiancemap","发光图" },
                            { "bruteforce", "BF算法(暴力计算)"},
                            { "lightcache","灯光缓存" },
                            { "photonmap","光子贴图" },
                            {"","" }
                        };
                        var secondEngineMap = new Dictionary<string, string>()
                        {
                            { "lightcache","灯光缓存" },
                            {"bruteforce", "BF算法(暴力计算)" },
                            {"photonmap","光子贴图" },
                            {"none","无" },
                             {"","" }
                        };
                        this.taskbaseinfo.Items.Add(new DetailItem()
                        {
                            Title = LanguageS.GetConstText("TaskDetail.FirstEngineLabel"),
                            Content = firstEngineMap[GetProperty("lightjobfirstengine")]
                        });
                        //lightjobsecondengine
                        this.taskbaseinfo.Items.Add(new DetailItem()
                        {
                            Title = LanguageS.GetConstText("TaskDetail.SecondEngineLabel"),
                            Content = secondEngineMap[GetProperty("lightjobsecondengine")]
                        });
                    }
                    else
                        PlusOneRow();
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.ColorLabel"),
                        Content = GetPropertyBool("colorchannel_enable")
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.AOLabel"),
                        Content = GetPropertyBool("aochannel_enable", ref hasAOChannel)
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = "材质通道图",
                        Content = GetPropertyBool("mtlchannel_enable")
                    });
                    // Offset 5 is passed to this row and to the subdivision row as a DetailItem
                    // property; how it is applied is decided by DetailView.
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Offset = 5,
                        Title = LanguageS.GetConstText("TaskDetail.RLabel"),
                        Content = GetProperty("aochannel_radiu")
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.DelOthersLabel"),
                        Content = GetPropertyBool("delete_other_channel")
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Offset = 5,
                        Title = LanguageS.GetConstText("TaskDetail.XifenLabel"),
                        Content = GetProperty("aochannel_subdiv")
                    });
                    // The PSD item is placed after the AO and channel rows and spans 10 columns
                    // before the separator line.
                    AddPSDItem(diPSD, 10);
                    this.taskbaseinfo2.Items.Add(new DetailLineItem());
                    // Shows tasktimeoutminutes divided by 60. The corona and fstorm branches show
                    // the same row in the same way.
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.TimeLimitLabel"),
                        Content = (TaskModel.tasktimeoutminutes / 60).ToString()
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.VRayLastLabel"),
                        Content = GetPropertyBool("use_latest_vray")
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.NewModeLabel"),
                        Content = GetPropertyBool("use_new_render_mode")
                    });
                    break;

                case "corona": //corona
                               //自定义参数
                    this.taskbaseinfo.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.ProcessLimitLabel"),
                        Content = GetProperty("_pass_limit")
                    });
                    // A numeric limit is divided by 60 unless pluginType is "0", then formatted
                    // with two decimals. For example, "90" with pluginType "1" or missing becomes
                    // "1.50", and with "0" it becomes "90.00". Text that does not parse is shown
                    // unchanged.
                    var timeLimt = GetProperty("_time_limit");
                    if (!string.IsNullOrEmpty(timeLimt))
                    {
                        if (double.TryParse(timeLimt, out var dtime))
                        {
                            if (GetProperty("pluginType") != "0")
                            {
                                dtime = dtime / 60.0;//秒转分钟
                            }
                            timeLimt = dtime.ToString("F2");
                        }
                    }
                    this.taskbaseinfo.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.TimeSpanLimitLabel"),
                        Content = timeLimt
                    });
                    this.taskbaseinfo.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.PassLimitLabel"),
                        Content = GetProperty("_noise_level_limit")
                    });

                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.ColorLabel"),
                        Content = GetPropertyBool("colorchannel_enable")
                    });
                    // The flag is reset before the AO item is read; GetPropertyBool then
                    // overwrites it with the parsed value.
                    hasAOChannel = false;
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.AOLabel"),
                        Content = GetPropertyBool("aochannel_enable", ref hasAOChannel)
                    });

                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.MTL"),
                        Content = GetPropertyBool("mtlchannel_enable")
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Offset = 5,
                        Title = LanguageS.GetConstText("TaskDetail.MaxSLimitLabel"),
                        Content = GetProperty("aochannel_radiu")
                    });
                    var delOthersItem = new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.DelOthersLabel"),
                        Content = GetPropertyBool("delete_other_channel")
                    };
                    // The span is set on the delete-others row so it fills the line before the PSD
                    // item is appended.
                    DetailView.SetColumnSpan(delOthersItem, 10);
                    this.taskbaseinfo2.Items.Add(delOthersItem);
                    AddPSDItem(diPSD, 10);
                    this.taskbaseinfo2.Items.Add(new DetailLineItem());
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.TimeLimitLabel"),
                        Content = (TaskModel.tasktimeoutminutes / 60).ToString()
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.NewModeLabel"),
                        Content = GetPropertyBool("use_new_render_mode")
                    });
                    break;

                case "fstorm"://FStorm Render

                    this.taskbaseinfo.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.PassSpaceLabel"),
                        Content = GetProperty("_noise_level_limit")
                    });
                    this.taskbaseinfo.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.TimeSpanLimitLabel2"),
                        Content = GetProperty("_time_limit")
                    });
                    this.taskbaseinfo.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.FSPassLimitLabel"),
                        Content = GetProperty("_pass_limit")
                    });

                    // A background thread waits 100 ms and then sets the height to 600 through the
                    // dispatcher. Because PlusOneRow below runs synchronously during Loaded, the
                    // 30-pixel reduction happens first and the delayed set leaves the final height
                    // at 600.
                    new Thread(() =>
                    {
                        Thread.Sleep(100);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.Height = 600;
                        });
                    })
                    { IsBackground = true }.Start();

                    PlusOneRow();
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.ColorLabel"),
                        Content = GetPropertyBool("colorchannel_enable")
                    });
                    hasAOChannel = false;
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.AOLabel"),
                        Content = GetPropertyBool("aochannel_enable", ref hasAOChannel)
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.DelOthersLabel"),
                        Content = GetPropertyBool("delete_other_channel")
                    });
                    var maxSLimitItem = new DetailItem()
                    {
                        Offset = 5,
                        Title = LanguageS.GetConstText("TaskDetail.MaxSLimitLabel"),
                        Content = GetProperty("aochannel_radiu")
                    };
                    DetailView.SetColumnSpan(maxSLimitItem, 10);
                    this.taskbaseinfo2.Items.Add(maxSLimitItem);
                    AddPSDItem(diPSD, 10);
                    this.taskbaseinfo2.Items.Add(new DetailLineItem());
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.TimeLimitLabel"),
                        Content = (TaskModel.tasktimeoutminutes / 60).ToString()
                    });
                    this.taskbaseinfo2.Items.Add(new DetailItem()
                    {
                        Title = LanguageS.GetConstText("TaskDetail.NewModeLabel"),
                        Content = GetPropertyBool("use_new_render_mode")
                    });
                    break;
            }

            #endregion 部分子插件信息

            #region 特殊重渲
            string srend = null;
            // The speed re-render label takes priority; a positive changepoolsource is checked
            // only when that label is absent or Labels is null.
            if (this.TaskModel.Labels?.Contains("task_speed_re_render") ?? false)
            {
                srend = "倍速重渲";
            }
            else if (this.TaskModel.changepoolsource > 0)
            {
                srend = "升内存重渲";
            }
            if (srend != null)
            {
                var srendItem = new DetailItem()
                {
                    Title = "特殊处理",
                    Content = srend,
                };
                DetailView.SetColumnSpan(srendItem, 2);
                // The special row is inserted directly after the software line. If softconfig is
                // not in Items, IndexOf returns -1 and the row goes to position 0.
                var index = this.taskbaseinfo.Items.IndexOf(softconfig);
                this.taskbaseinfo.Items.Insert(index + 1, srendItem);
            }

            #endregion 特殊重渲
            taskbaseinfo.Items.Add(new DetailItem()
            {
                Title = "大内存选用",
                Content = GetPropertyBool("user_use_big_memery_machine"),
            });

            // The layout is refreshed only after every item is added, including the insert above.
            // The second page is then hidden until otherPages_GotoNext shows it.
            taskbaseinfo.RefreshLayout();
            taskbaseinfo2.RefreshLayout();
            this.taskbaseinfo2.Visibility = Visibility.Collapsed;

            // The missing-file and hidden-light rows appear only when their keys exist in
            // Properties, unlike the rows above that show "否" or blank for absent keys.
            if (TaskModel.Properties?.ContainsKey("missingfilecount") ?? false)
            {
                this.others.Items.Add(new DetailItem()
                {
                    Title = LanguageS.GetConstText("TaskDetail.MissingFileCount"),
                    Content = string.Format(LanguageS.GetConstText("TaskDetail.MissingFileCountFormat"), TaskModel.Properties["missingfilecount"])
                });
            }
            if (TaskModel.Properties?.ContainsKey("hiddenlight") ?? false)
            {
                others.Items.Add(new DetailItem() { Title = LanguageS.GetConstText("TaskDetail.HiddenLight"), Content = GetPropertyBool("hiddenlight") });
            }
            // The warning row always appears and shows the warns count, or 0 when warns is null.
            // Clicking it calls PluginWarningShow.
            others.Items.Add(new DetailPluginWarnItem()
            {
                Title = LanguageS.GetConstText("TaskDetail.PluginWarn"),
                Content = "共" + (warns?.Count ?? 0) + "条",
                ClickAction = PluginWarningShow,
            });

            others.RefreshLayout();
        }

        /// <summary>
        /// Sends one request for up to 999 frames, starting at row 0 and ordered ascending by the
        /// id column, filtered by this task's id. Completion is handled by
        /// GetFrameListItem_Complated.
        /// </summary>
        private void BlockRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            if (loadBlocks)
            {
                return;
            }

            loadBlocks = true;
            // The frame list is reset before the request starts, so no rows are shown until the
            // result arrives.
            lstFrames.ResetLayout();
            var getFrameListItem = new GetFrameListItem()
            {
                TaskId = TaskModel.Id,
                Owner = TaskModel.Owner,
                SendData = new DatatablesSenderModel()
                {
                    Length = 999,
                    Start = 0,
                    Columns = new List<ColumnModel>() {
                    new ColumnModel(){ Data="id",Orderable=true, Search= new SearchModel("")},
                    ColumnModel.CreateColumn("rendertaskid",false,true,TaskModel.Id.ToString())
                },
                    Order = new List<OrderModel>() {
                    new OrderModel(){ dir= OrderType.asc,column=0}
                },
                    Search = new SearchModel("")
                }
            };
            getFrameListItem.Complated += GetFrameListItem_Complated;
            getFrameListItem.Start();
        }

        /// <summary>
        /// The API event may be raised off the UI thread, so building and assigning the rows goes
        /// through Dispatcher.Invoke.
        /// </summary>
        private void GetFrameListItem_Complated(object sender, ApiEventArgs<DataTablesResult<List<FrameListModel>>> e)
        {
            this.Dispatcher.Invoke(() =>
            {
                var PicFrameDatas = new List<PicFrameModel>();
                foreach (var item in e.ResultData.Data)
                {
                    // Each run time is the difference of the two raw time values and is used as
                    // seconds. A negative value is clamped to 0, so CompletedTime 100 with
                    // StartRenderTime 160 shows 00:00:00, while a 3725 difference shows 01:02:05.
                    var run = item.CompletedTime - item.StartRenderTime;
                    if (run < 0)
                    {
                        run = 0;
                    }
                    PicFrameDatas.Add(new PicFrameModel()
                    {
                        FrameName = "0-" + item.FrameIndex,
                        StartTime = item.StartRenderTime.GetDateTime().ToString("yy-MM-dd HH:mm:ss"),
                        EndTime = item.CompletedTime.GetDateTime().ToString("yy-MM-dd HH:mm:ss"),
                        RenderTime = TimeSpan.FromSeconds(run).ToString()
                    });
                }

                this.lstFrames.ItemsSource = PicFrameDatas;
            });
        }

        /// <summary>
        /// Shrinks the window by 30 pixels whenever a branch adds one row fewer than the layout
        /// allows for.
        /// </summary>
        private void PlusOneRow()
        {
            this.Height -= 30;
        }

        /// <summary>
        /// A null level returns an empty string; otherwise the level indexes the array from 0, so
        /// level 2 gives the third entry.
        /// </summary>
        private string getVipShow(int? v)
        {
            if (!v.HasValue)
                return "";
            var showlist = new[]
            {
                "会员",
                "普通会员","嘉朋卡","贵宾卡","金爵卡","至尊卡"
            };
            return showlist[v.Value];
        }

        /// <summary>
        /// Overload for callers that need only the display text; the parsed flag is discarded.
        /// </summary>
        private string GetPropertyBool(string key)
        {
            var b = false;
            return GetPropertyBool(key, ref b);
        }

        /// <summary>
        /// Reads the value lower-cased, so "True" and "TRUE" both count as true. A missing key
        /// gives "", which yields "否" and sets b to false.
        /// </summary>
        private string GetPropertyBool(string key, ref bool b)
        {
            var v = GetProperty(key, true);
            if (v.ToLower() == "true")
            {
                b = true;
                return "是";
            }
            else
            {
                b = false;
                return "否";
            }
        }

        /// <summary>
        /// Returns "" when Properties is null or the key is absent, so callers can compare or look
        /// up without null checks. hasBool only lower-cases the stored value.
        /// </summary>
        private string GetProperty(string key, bool hasBool = false)
        {
            if (TaskModel.Properties?.ContainsKey(key) ?? false)
            {
                if (hasBool)
                {
                    return TaskModel.Properties[key].ToLower();
                }
                else
                {
                    return TaskModel.Properties[key];
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The two pages are shown one at a time; next shows taskbaseinfo2 and previous restores
        /// taskbaseinfo.
        /// </summary>
        private void otherPages_GotoNext(object sender, EventArgs e)
        {
            this.taskbaseinfo.Visibility = Visibility.Collapsed;
            this.taskbaseinfo2.Visibility = Visibility.Visible;
        }

        private void otherPages_GotoPrev(object sender, EventArgs e)
        {
            this.taskbaseinfo.Visibility = Visibility.Visible;
            this.taskbaseinfo2.Visibility = Visibility.Collapsed;
        }

        #region 插件忽略问题

        /// <summary>
        /// Filled in TaskDetail2Wnd_Loaded from the "log" property and read by PluginWarningShow,
        /// which relies on Loaded having run first.
        /// </summary>
        public List<string> warns { get; set; }
        /// <summary>
        /// Parsed once from LogMap on the first PluginWarningShow call and then shared by every
        /// window instance, because it is static.
        /// </summary>
        private static Dictionary<string, string> LogMapS;

        /// <summary>
        /// 常见问题
        /// </summary>
        private const string LogMap = @"1:没有选择摄像机
2:没有检测到灯光
3:首选项设置-->Gamma和LUT-->材质和颜色'不是默认设置
4:文件输出伽马不是1.0，'VRay-->颜色贴图-->伽马'设置不是1.0
5:当前渲染器是VRay，模型用到了CR(Corona Renderer)的(灯光或摄影机)
6:当前渲染器是CR(Corona Renderer)，模型用到了VRay的(灯光或摄影机)
7:V-Ray->全局开关->灯光：没有开启，可能导致渲染结果很暗
8:V-Ray->全局开关->隐藏灯光：没有开启，可能导致设置的灯光不起作用
9:V-Ray->全局开关->概率灯光(或者均匀概率，或者自适应灯光)：开启概率灯光可能导致噪点
10:V-Ray->全局开关->最大深度：设置太大(>=3)，可能导致渲染时间过长
11:V-Ray->块图像采样器->最小细分：绝大多数情况下应该设置为1
12:V-Ray->图像采样器->过滤器图版匹配(Plate Match)不支持云渲染，建议选用Mitchell-Netravali或Catmull Rom
13:V-Ray->全局性蒙特卡洛->全局细分倍增：设置太大(>2.0)，可能导致渲染时间过长
14:V-Ray->全局性蒙特卡洛->适应数量: 设置太小(<0.5)，可能导致渲染时间过长
15:V-Ray->全局性蒙特卡洛->澡波阈值: 设置太小(<0.001)，可能导致渲染时间过长
16:GI->发光贴图->当前预设: 设置太高，可能导致渲染时间过长
17:GI->发光贴图->模式：模式不应该设置为动画，会导致渲染出错
18:GI->发光贴图：最大速率 < 最小速率, 可能导致渲染时间过长
19:GI->发光贴图：最小速率和最大速率相差太大(>2)，可能导致渲染时间过长
20:GI->发光贴图->细分：设置太大(>100)，可能导致渲染时间过长
21:GI->发光贴图->插值采样：设置太大(>80)，可能导致渲染时间过长
22:GI->灯光缓存->模式：设置为渐进路径跟踪，渲染结果可能不正确
23:GI->灯光缓存->细分：设置太大(>2000)，可能导致渲染时间过长
24:资源文件不存在
25:资源文件重名
26:vray用cr的材质
27:cr用vray的材质
28:场景启用了VRay的混合灯光，但是输出文件格式不是EXR
29:场景启用了Corona的混合灯光，但是输出文件格式不是CXR
30:V-Ray->全局开关->覆盖深度：设置>=5,导致渲染时间过长
31:V-Ray->渐进图像采样器->噪波阈值和渲染时间，能都设置为0，导致渲染时间过长
32:V-Ray->块图像采样器->噪波阈值设置为0，导致渲染时间过长
33:未开启小光子，灯光缓存模式从文件，文件名000_kx_vray_lightcache.vrlmap
34:未开启小光子，发光贴图模式从文件，文件名000_kx_vray_irradmap.vrmap
10001:通道名有问题但继续提交的";

        /// <summary>
        /// Builds the code table on first use, then lists each entry of warns with a running number
        /// starting at 1. Known codes show their message, and unknown codes show the unknown-issue
        /// text followed by the code. An empty list shows a toast instead of a message box.
        /// </summary>
        public void PluginWarningShow()
        {
            if (LogMapS == null)
            {
                var map = new Dictionary<string, string>();
                foreach (var item in LogMap.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The split uses only the first colon, so a message that contains more colons
                    // keeps them. For example, "12:a:b" gives key "12" and value "a:b".
                    var colonIndex = item.IndexOf(':');
                    map[item.Substring(0, colonIndex)] = item.Substring(colonIndex + 1);
                }
                LogMapS = map;
            }

            if (warns.Count == 0)
            {
                this.ShowToast("暂无问题记录");
                return;
            }

            List<string> lines = new List<string>();
            int i = 0;
            foreach (var code in warns)
            {
                i++;
                if (LogMapS.ContainsKey(code))
                {
                    lines.Add(i + "." + LogMapS[code]);
                }
                else
                {
                    lines.Add(i + ".未知问题" + code);
                }
            }

            this.ShowMsg(string.Join("\n", lines), "插件忽略提示");
        }

        #endregion 插件忽略问题

        #region 任务Id显示

        /// <summary>
        /// Shows the internal task Id in a message box with a copy button that puts the same Id on
        /// the clipboard, plus a close button.
        /// </summary>
        private void TaskRIdShow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowMsg("任务内置Id：" + TaskModel.Id.ToString(), "提示",
                    new List<MsgHandler>()
                    {
                        new MsgHandler("复制",()=>{
                            GARLEZO.Basic.Services.Shell.Clipboard.Copy(TaskModel.Id.ToString());
                        }),
                        new MsgHandler("关闭")
                    });
        }

        /// <summary>
        /// Adds the shared PSD item to the second page, then sets its column span to col.
        /// </summary>
        private void AddPSDItem(DetailItem diPSD, int col)
        {
            this.taskbaseinfo2.Items.Add(diPSD);
            DetailView.SetColumnSpan(diPSD, col);
        }

        /// <summary>
        /// The command is always enabled, so the Id message can be opened in any task state.
        /// </summary>
        private void TaskRIdShow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion 任务Id显示

        /// <summary>
        /// Opens the download file dialog modally for this task, owned by and centred on the
        /// containing window.
        /// </summary>
        private void downloaddir_ShowFiles(object sender, EventArgs e)
        {
            var diag = new DownloadFileMapWnd() { Owner = Window.GetWindow(this), TaskVM = this.TaskModel, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            diag.ShowDialog();
        }
    }
}
