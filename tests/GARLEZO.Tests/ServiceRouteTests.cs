using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Client.ViewModels;
using GARLEZO.Client.Views.Wnds;
using GARLEZO.Pictures.Services;
using GARLEZO.Renders.Models.TimeSpans;
using GARLEZO.Renders.Services;
using GARLEZO.Renders.Services.Emojis;
using GARLEZO.Renders.Services.WebSockets;
using GARLEZO.Renders.WebItems.Kx;
using GARLEZO.Renders.WebItems.PayInfos;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The screens' calls that the stand-in serves beside the other areas: each sent by the
    /// client's own web item or service, and read back as the screen reads it.
    /// </summary>
    [Collection("StandIn")]
    public class ServiceRouteTests : IClassFixture<StandInService>
    {
        private static readonly string Png = Convert.ToBase64String(new byte[] { 137, 80, 78, 71, 1, 2, 3 });

        private readonly StandInService service;

        public ServiceRouteTests(StandInService service)
        {
            this.service = service;
        }

        private static DatatablesSenderModel Page(params ColumnModel[] columns)
        {
            return new DatatablesSenderModel { Start = 0, Length = 20, Columns = columns.ToList(), Order = OrderModel.BuildDefaultOrderList() };
        }

        private static async Task<RenderTaskModel> GetTask(long id)
        {
            return (await new GetSimpleTaskListItem { SendData = new List<long> { id } }.StartAsync()).Data.Single();
        }

        private long User(string username, object info)
        {
            return (long)service.Stub("stub/user", new { username, password = StandInService.Password, info });
        }

        /// <summary>
        /// A task of the owner with one rendered picture.
        /// </summary>
        private long RenderedTask(long owner, object fields)
        {
            var id = service.AddTasks(owner, fields)[0];
            service.Stub("stub/task/result", new { id, frames = new[] { new { frameindex = 1, status = 5, files = new[] { new { name = id + "/hall.png", content = Png } } } } });
            return id;
        }

        [Fact]
        public async Task FullUserInfoCompletesTheProfile()
        {
            var id = await service.SignIn("svc_profile");
            var sent = await new UpdateOtherInfoItem
            {
                SendData = new UpdateOtherInfoModel { Id = id, Email = "p@mail.test", Fullname = "张三", Company = "光影", Industry = "建筑", Position = "设计", Weixin = "wx1", SoftwaresUsed = new List<string> { "__empty__" } }
            }.StartAsync();
            var user = (await new GetUserInfoItem().StartAsync()).Data;

            Assert.Equal(0, sent.Code);
            Assert.Equal(new[] { "张三", "光影", "p@mail.test" }, new[] { user.FullName, user.Company, user.Email });
            Assert.Empty(user.SoftwaresUsed);
            Assert.True(GetUserInfoItem.FillAllInfos);
        }

        [Fact]
        public async Task VipDayIsKeptWithItsChangeTime()
        {
            await service.SignIn("svc_vipday", new { picturelevel2 = 2 });

            var first = await new SetVipDayItem { SendData = new VipDayModel { Day = 0 } }.StartAsync();
            var user = (await new GetUserInfoItem().StartAsync()).Data;

            Assert.Equal(0, first.Code);
            Assert.Equal("0", user.Properties["recharge_day"]);
            Assert.True(DateTime.Now - long.Parse(user.Properties["recharge_day_last_modify_time"]).GetDateTime() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task Render96PackIsOnSaleAndItsWeChatTradeIsMade()
        {
            await service.SignIn("svc_pack96");
            var setting = await new GetRender96SettingItem().StartAsync();
            var trade = (await new WxBuyRender96TimeItem().StartAsync()).Data;

            Assert.True(GetRender96SettingItem.GetSettingBool(setting.Data, "96.render.time.can.buy", false));
            Assert.False(string.IsNullOrEmpty(trade.QrCode));
        }

        [Fact]
        public async Task ReferralListHoldsTheUsersRegisteredWithTheReferrer()
        {
            await service.SignIn("svc_referrer");
            User("svc_referee", new { introducername = "svc_referrer", registertime = 1700000000 });

            var list = await new GetRefereeListItem { SendData = Page(new ColumnModel { Data = "id", Orderable = true }) }.StartAsync();

            Assert.Equal("svc_referee", list.Data.Single().Username);
            Assert.Equal(1700000000, list.Data.Single().RegisterTime);
        }

        [Fact]
        public async Task CompanyIsFoundAndAppliedTo()
        {
            var company = User("svc_company", new { Type = 2, Company = "光影公司" });
            await service.SignIn("svc_applicant");

            var found = (await new SearchCompanyItem { CompanyId = company.ToString() }.StartAsync()).Data;
            var none = (await new SearchCompanyItem { CompanyId = "999999" }.StartAsync()).Data;
            var applied = await new JoinCompanyItem { SendData = new ApplyToCompanyModel { company_id = company } }.StartAsync();

            Assert.Equal(company, found.CompanyId);
            Assert.Equal("光影公司", found.CompanyName);
            Assert.Equal(0, none.CompanyId);
            Assert.Equal(0, applied.Code);
        }

        [Fact]
        public async Task AdvertsPutInAreFetched()
        {
            service.Stub("stub/adverts", new[] { new { Name = "spring", AppType = -1, Enable = true, NavigateUrl = service.Host + "spring.png" } });

            var adverts = (await new GetAdvertItem().StartAsync()).Data;

            Assert.Equal("spring", adverts.Single().Name);
        }

        [Fact]
        public async Task JumpCodeIsMadeForTheSignedInUser()
        {
            await service.SignIn("svc_jump");

            var code = await new CreateJumpCodeItem { WebSiteUrl = "https://www.cloudrender.example/home" }.StartAsync();

            Assert.Equal(0, code.Code);
        }

        [Fact]
        public async Task MainAccountReadsItsSubAccountsTasksFramesAndFiles()
        {
            var parent = await service.SignIn("svc_parent");
            var sub = User("svc_sub", new { ParentId = parent });
            var id = RenderedTask(sub, new { name = "hall", status = 1 });
            service.AddTasks(parent, new { name = "own" });

            var tasks = await new GetSubuserAllTaskListItem { SendData = Page(ColumnModel.CreateColumn("id")) }.StartAsync();
            var frames = await new GetSubuserFrameListItem { SendData = Page(ColumnModel.CreateColumn("rendertaskid", false, false, id.ToString())) }.StartAsync();
            var size = await new CheckDownloadSizeItem { SendData = new SubUserDownloadSizeModel { SubUserID = sub, FilePath = id + "/hall.png" } }.StartAsync();

            Assert.Equal(id, tasks.Data.Single().ID);
            Assert.Equal("svc_sub", tasks.Data.Single().OwnerName);
            Assert.Equal(1, frames.Data.Single().FrameIndex);
            Assert.Equal(7, size.Data);
        }

        [Fact]
        public async Task HistoryMonthOfTheTaskListListsAndDeletesItsTasks()
        {
            var owner = await service.SignIn("svc_history");
            var old = service.AddTasks(owner, new { name = "old", createtime = new DateTime(2019, 12, 10).GetServerTime() })[0];
            service.AddTasks(owner, new { name = "new" });
            var month = new SelectorItemModel { UrlSub = "/201912" };

            var list = new GetTaskListItem { SendData = Page(ColumnModel.CreateColumn("id")) };
            month.FillPageItem(list, "createtime");
            var page = await list.StartAsync();
            var delete = new DelTaskItem { Id = old.ToString() };
            delete.Url += month.UrlSub;
            var deleted = await delete.StartAsync();
            var gone = new GetSimpleTaskListItem { SendData = new List<long> { old } };
            gone.Errored += (s, e) => { };

            Assert.Equal(old, page.Data.Single().ID);
            Assert.Equal(0, deleted.Code);
            Assert.Equal(8, (await gone.StartAsync()).Code);
        }

        [Fact]
        public async Task AiExtendOfARenderedImageIsAccepted()
        {
            var owner = await service.SignIn("svc_aiextend");
            var id = RenderedTask(owner, new { name = "hall", status = 1 });

            var sent = await new CreateAiExtendTaskItem { SendData = new CreateAiExtendTaskModel { Id = id, Width = 1100, Height = 550, AoEnable = true } }.StartAsync();

            Assert.Equal(0, sent.Code);
        }

        [Fact]
        public async Task ResultMailMarksTheTaskToMail()
        {
            var owner = await service.SignIn("svc_mail");
            var id = service.AddTasks(owner, new { name = "hall", status = 1 })[0];

            var sent = await new RenderResultSavedItem { SendData = new RenderResultSavedModel { Id = id, EMail = "me@mail.test", Format = "{name}", AutoDownload = false } }.StartAsync();
            var task = await GetTask(id);

            Assert.Equal(0, sent.Code);
            Assert.Equal(1, task.sendtype);
            Assert.False(task.autodownload);
        }

        [Fact]
        public async Task PreviewShowsTheImageBeingRendered()
        {
            var owner = await service.SignIn("svc_preview");
            var id = service.AddTasks(owner, new { name = "hall", status = 1 })[0];
            service.Stub("stub/task/rendering", new { id, frameindex = 1, taskid = 7, progress = "45%", snapshot = Png });
            var preview = new PreviewService();
            var done = new TaskCompletionSource<Dictionary<string, string>>();
            preview.GetPreviewSnapshotCompleted += (s, e) => done.TrySetResult(e.ResultData.Data);
            preview.GetPreviewSnapshotErrored += (s, e) => done.TrySetResult(null);

            preview.GetPreviewSnapshot(id, "hall.png", 0, 1);
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(30000)));
            var shown = done.Task.Result;

            Assert.Equal(Png, shown["snapshot"]);
            Assert.Equal("45%", shown["progress"]);
        }

        [Fact]
        public async Task ConsumptionListHoldsTheRenderAndSourceDownloadCharges()
        {
            var owner = await service.SignIn("svc_consume", new { balancevideo = 1000 });
            var id = RenderedTask(owner, new { name = "hall", status = 1, gross = 250, apptype = 0 });
            Assert.Equal(0, (await new DownloadPayItem { SendData = new DownloadPayModel { TaskId = id } }.StartAsync()).Code);

            // As the user centre asks for the consumption list.
            var list = new GetPayListItem { SendData = Page(ColumnModel.CreateColumn("time", true), ColumnModel.CreateColumn("action", false, true, "2"), ColumnModel.CreateColumn("apptype", false, false, "0")) };
            new SelectorItemModel { IsRealTime = true, UrlSub = "" }.FillPageItem(list, "time");
            var records = (await list.StartAsync()).Data.OrderBy(m => m.Method).ToList();

            Assert.Equal(new[] { 1, 16 }, records.Select(m => m.Method));
            Assert.Equal(250, records[0].Gross);
            Assert.All(records, m => Assert.Equal("hall", m.RenderTaskName));
        }

        [Fact]
        public async Task EmojiPacksOfTheSupportMailsAreFetchedAtStart()
        {
            Environment.SetEnvironmentVariable("USERPROFILE", VideoTests.NewFolder());

            EmojiService.InitUpdate();
            List<EmojiItemModel> emojis = null;
            for (int i = 0; i < 100 && emojis == null; i++)
            {
                await Task.Delay(100);
                try
                {
                    emojis = EmojiService.GetEmojiList(EmojiService.EmojiPacketList.Single().Key);
                }
                catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException)
                {
                }
            }

            // What the mail window shows: the pack's tab and its pictures.
            Assert.Equal("默认", EmojiService.EmojiPacketList.Single().Name);
            Assert.Equal(new[] { "1", "2", "3" }, emojis.Select(m => m.Key));
            Assert.True(File.Exists(EmojiService.GetEmojiFilename("kx", emojis[0])));
        }

        [Fact]
        public void LogsAskedForByTheServiceAreUploaded()
        {
            var logPath = LogConfigModel.Default.LogPath;
            LogConfigModel.Default.LogPath = VideoTests.NewFolder();
            try
            {
                File.WriteAllText(Path.Combine(LogConfigModel.Default.LogPath, LogConfigModel.Default.LogName + "." + DateTime.Now.ToString("yyyyMMdd") + ".klog"), "entries");

                var reply = (ApiResultBasic)new ControlController().GetLogs(new LogGetterModel { OffsetDay = 1 });

                Assert.True(reply.IsSuccess(), reply.Msg);
            }
            finally
            {
                LogConfigModel.Default.LogPath = logPath;
            }
        }

        [Fact]
        public async Task TransferTimeIsRecorded()
        {
            await service.SignIn("svc_transfer");

            var sent = await new AddTransferTimeSpanRecordItem { SendData = new TransferTimeSpanRecordModel { taskids = "1", size = 100, status = 1, totaltime = 3, datacenter = 1 } }.StartAsync();

            Assert.Equal(0, sent.Code);
        }
    }
}
