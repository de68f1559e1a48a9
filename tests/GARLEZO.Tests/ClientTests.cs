using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Services.WebSockets;
using GARLEZO.Client.Services;
using GARLEZO.Client.Services.WebSockets;
using GARLEZO.Client.Views.Achievements;
using GARLEZO.Client.Views.UCs;
using GARLEZO.Renders.Services.Achieves;
using GARLEZO.Renders.WebItems.Profiles;
using GARLEZO.Renders.WebItems.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The jobs of GARLEZO.Client beneath its screens.
    /// </summary>
    [Collection("StandIn")]
    public class ClientTests : IClassFixture<StandInService>
    {
        private readonly StandInService service;

        public ClientTests(StandInService service)
        {
            this.service = service;
        }

        private JToken StubGet(string pathAndQuery)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return JObject.Parse(client.DownloadString(service.Host + pathAndQuery))["data"];
            }
        }

        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garlezo-client-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string NewFile(string name, int length)
        {
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            var file = Path.Combine(NewFolder(), name);
            File.WriteAllBytes(file, bytes);
            return file;
        }

        private static async Task<bool> Until(Func<bool> done, int seconds = 60)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); !done(); await Task.Delay(200))
            {
                if (DateTime.Now > until)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// What the save dialog's OK of DownloadZipService.Do starts for a task whose source is
        /// packed again first (the dialog, and the message boxes around it, are WPF).
        /// </summary>
        private static void PackAndDownload(long id, string owner, long ownerId, string file)
        {
            DownloadZipService.DownloadSetZipping.Add("DZIP" + id);
            var info = new DownloadZipFileInfo(id, owner, ownerId, null, 1, 0, "hall", null, 0, "S" + id, "DZIP" + id, file);
            typeof(DownloadZipService).GetMethod("DoReDissTransfer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { info });
        }

        private static DownloadZip ZipDownload(long id)
        {
            return TransferItemBase.TransferItemList.OfType<DownloadZip>().FirstOrDefault(m => m.ZipId == "DZIP" + id);
        }

        [Fact]
        public async Task SourceZipIsPackedDownloadedAndCharged()
        {
            var owner = await service.SignIn("clientzip");
            var id = service.Stub("stub/tasks", new { owner, tasks = new[] { new { name = "hall", status = 2 } } })[0].Value<long>();
            var source = File.ReadAllBytes(NewFile("hall.max", 70000));
            service.Stub("stub/task/source", new { id, name = "hall.max", content = Convert.ToBase64String(source) });
            var file = Path.Combine(NewFolder(), "hall.zip");
            var changes = new List<long>();
            EventHandler<long> changed = (s, e) => changes.Add(e);
            DownloadZipService.DownloadSetZippingChanged += changed;
            try
            {
                PackAndDownload(id, "clientzip", owner, file);

                // Once packed, the download of the packed file starts and the packing mark goes.
                var myUrl = typeof(DownloadZip).GetField("myUrl", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.True(await Until(() => ZipDownload(id) is DownloadZip d && (string)myUrl.GetValue(d) != ""));
                Assert.DoesNotContain("DZIP" + id, DownloadZipService.DownloadSetZipping);
                Assert.Equal(new[] { id }, changes);
                var download = ZipDownload(id);
                Assert.Equal(file, download.Filename);

                // Its block, as DownloadZip makes it (the transfer manager that would run it saves its
                // progress through WPF's Application).
                var url = (string)myUrl.GetValue(download);
                var block = new DownloadZip2Item { TransferItemBase = download, DataCenter = 1, StartPosition = 0, BlockSize = download.FileSize, Url = url };
                ((Dictionary<string, object>)block.QueryParamters)["hasher"] = "crc32";
                var done = new TaskCompletionSource<bool>();
                block.TransferCompleted += (s, e) => done.TrySetResult(true);
                block.TransferErrored += (s, e) => done.TrySetResult(false);
                block.Start();
                Assert.True(await done.Task);

                var unpacked = file + ".d";
                ZipFile.ExtractToDirectory(file, unpacked);
                Assert.Equal(source, File.ReadAllBytes(Path.Combine(unpacked, "hall.max")));
                // The block's hash is the one the service lists for that range in the hash file.
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.Cookie] = ApiBasic.Cookies;
                    var hashes = JsonConvert.DeserializeObject<Dictionary<string, string>>(client.DownloadString(service.Host + url + ".kxhash.json"));
                    Assert.Equal(hashes[block.RangeKey], block.HashValue);
                }
            }
            finally
            {
                DownloadZipService.DownloadSetZippingChanged -= changed;
                var download = ZipDownload(id);
                if (download != null)
                {
                    TransferItemBase.RemoveThis(download);
                }
            }
            // The charge that follows a finished download (sent after the "done" box, which is WPF).
            Assert.Equal(0, (int)StubGet("stub/task/sourcepays?id=" + id));
            Assert.True((await new DownloadPayItem { SendData = new DownloadPayModel { TaskId = id } }.StartAsync()).IsSuccess());
            Assert.Equal(1, (int)StubGet("stub/task/sourcepays?id=" + id));
        }

        [Fact]
        public async Task SourceThatCannotBePackedIsNotDownloaded()
        {
            var owner = await service.SignIn("clientzipfail");
            // A task whose source package never arrived whole.
            var id = service.Stub("stub/tasks", new { owner, tasks = new[] { new { name = "hall", status = 2 } } })[0].Value<long>();
            var file = Path.Combine(NewFolder(), "hall.zip");
            var changes = new List<long>();
            EventHandler<long> changed = (s, e) => changes.Add(e);
            DownloadZipService.DownloadSetZippingChanged += changed;
            try
            {
                PackAndDownload(id, "clientzipfail", owner, file);

                // The marks are let go (before the failure box, which is WPF), so it can be asked again.
                Assert.True(await Until(() => changes.Contains(id)));
                Assert.DoesNotContain("DZIP" + id, DownloadZipService.DownloadSetZipping);
                Assert.Null(ZipDownload(id));
                Assert.False(File.Exists(file));
            }
            finally
            {
                DownloadZipService.DownloadSetZippingChanged -= changed;
            }
        }

        [Fact]
        public void LogPacketHoldsTheChosenDaysAndTheDictionaries()
        {
            // A log folder as the logger writes it: one file a day, the dictionaries beside them.
            var dir = NewFolder();
            var name = LogConfigModel.Default.LogName;
            var today = DateTime.Now.Date;
            foreach (var days in new[] { 0, 1, 2, 5, 12 })
            {
                var log = Path.Combine(dir, name + "." + today.AddDays(-days).ToString("yyyyMMdd") + ".klog");
                File.WriteAllText(log, "entries");
                File.SetLastWriteTime(log, today.AddDays(-days).AddHours(1));
            }
            File.WriteAllText(Path.Combine(dir, name + ".kdic"), "dic");
            File.WriteAllText(Path.Combine(dir, name + "-1.kdic"), "dic");
            File.WriteAllText(Path.Combine(dir, "other." + today.ToString("yyyyMMdd") + ".klog"), "other program");
            string[] Packed(int offset)
            {
                var package = Path.Combine(dir, offset + ".klogpkg");
                LoggerPacket.Packet(dir, name, offset, package);
                ZipFile.ExtractToDirectory(package, package + ".d");
                return Directory.GetFiles(package + ".d").Select(Path.GetFileName).OrderBy(m => m).ToArray();
            }
            string[] Expected(params int[] days)
            {
                return days.Select(m => name + "." + today.AddDays(-m).ToString("yyyyMMdd") + ".klog")
                    .Concat(new[] { name + ".kdic", name + "-1.kdic" }).OrderBy(m => m).ToArray();
            }

            // AboutUC's choices: today (1), three days (3), ten days (10).
            Assert.Equal(Expected(0), Packed(1));
            Assert.Equal(Expected(0, 1, 2), Packed(3));
            Assert.Equal(Expected(0, 1, 2, 5), Packed(10));
        }

        private class Named : ICanSearchModel
        {
            public Named(string text)
            {
                RawTextList = new[] { text };
            }

            public ICollection<string> RawTextList { get; }
        }

        [Fact]
        public async Task SearchBoxListsTheWholeNameFirstThenTheMostHits()
        {
            var models = new[] { "alpha-beta", "gamma", "beta beta", "Beta" }.Select(m => new Named(m)).ToList();
            models.AddRange(Enumerable.Range(1, 9).Select(m => new Named("zeta" + m)));
            // As the sub-account search box asks.
            var search = new FuzzyTextSearch { SearchType = TextSearchType.EqualsIgnoreCase | TextSearchType.IncludeIgnoreCase, MaxResultCount = 8 };

            var found = (await search.DoSearch(models, "beta")).ToList();
            Assert.Equal(new[] { "Beta", "beta beta", "alpha-beta" }, found.Select(m => m.Model.RawTextList.First()));
            Assert.Equal(new[] { "", "beta", " ", "beta" }, found[1].SplitList);
            Assert.Equal(new[] { "alpha-", "beta" }, found[2].SplitList);
            Assert.Equal(8, (await search.DoSearch(models, "eta")).Count);

            // Words of the search in any order, then single letters, rank below.
            search.SearchType = TextSearchType.SpaceWordHasIgnoreCase | TextSearchType.CharHas;
            found = (await search.DoSearch(new[] { "mr", "farm", "Render Farm", "xyz" }.Select(m => new Named(m)).ToList(), "farm render")).ToList();
            Assert.Equal(new[] { "Render Farm", "farm", "mr" }, found.Select(m => m.Model.RawTextList.First()));
            Assert.Equal(new[] { 2000, 1000, 4 }, found.Select(m => m.Degree));
        }

        /// <summary>
        /// A request with the query, cookie and headers the mail and feedback screens add to their
        /// picture uploads.
        /// </summary>
        private static HttpRequestMessage AsTheScreensPost(string path)
        {
            var query = "";
            if (ApiBasic.BuilderDefaultQueryFunc != null)
            {
                query = string.Join("&", ApiBasic.BuilderDefaultQueryFunc().Select(m => WebUtility.UrlEncode(m.Key) + "=" + WebUtility.UrlEncode(m.Value)));
                query = query.Length > 0 ? "?" + query : "";
            }
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(path + query, UriKind.RelativeOrAbsolute));
            request.Headers.Add("Cookie", ApiBasic.Cookies);
            if (ApiBasic.DefaultUserAgent != null)
            {
                request.Headers.Add("User-Agent", ApiBasic.DefaultUserAgent);
            }
            foreach (var h in ApiBasic.BuilderDefaultHeadersFunc?.Invoke() ?? new Dictionary<string, string>())
            {
                request.Headers.Add(h.Key, h.Value);
            }
            return request;
        }

        [Fact]
        public async Task MailPictureIsUploadedAndServedAtTheAnsweredAddress()
        {
            await service.SignIn("clientmail");
            var file = NewFile("shot.png", 3000);
            // As MailMsgWnd sends a picked picture (its host is the mail server's, here the stand-in).
            var request = AsTheScreensPost(service.Host + "client/mail/user/image");
            var form = new MultipartFormDataContent(Guid.NewGuid().ToString("N"));
            form.Add(new StreamContent(File.OpenRead(file)), "File", Path.GetFileName(file));
            request.Content = form;
            using (var client = new HttpClient(new HttpClientHandler { UseCookies = false }))
            {
                var reply = JsonConvert.DeserializeObject<ApiResultBasic<string>>(await (await client.SendAsync(request)).Content.ReadAsStringAsync());

                Assert.True(reply.IsSuccess());
                Assert.EndsWith(".png", reply.Data);
                Assert.Equal(File.ReadAllBytes(file), await client.GetByteArrayAsync(reply.Data));
            }
        }

        private static async Task<ApiResultBasic> SendFeedback(string content, int grade, List<long> imageIds)
        {
            // FeedbackModel is internal to the client: built as CommitFeedback builds it.
            var type = typeof(ResultModel).Assembly.GetType("GARLEZO.Client.Views.UCs.FeedbackModel");
            var feedback = Activator.CreateInstance(type);
            type.GetProperty("Context").SetValue(feedback, content);
            type.GetProperty("Type").SetValue(feedback, 0);
            type.GetProperty("Grade").SetValue(feedback, grade);
            if (imageIds != null)
            {
                type.GetProperty("img_ids").SetValue(feedback, imageIds);
            }
            var item = (ApiBasicItem<ApiResultBasic>)Activator.CreateInstance(typeof(ApiBasicItemJson<>).MakeGenericType(type));
            item.GetType().GetProperty("SendData").SetValue(item, feedback);
            item.Url = "api/v1/pay/feedback/add";
            return await item.StartAsync();
        }

        [Fact]
        public async Task FeedbackIsKeptWithItsPictures()
        {
            await service.SignIn("clientfeedback");
            var files = new[] { NewFile("a.png", 1000), NewFile("b.jpg", 2000) };
            // The pictures first, as CommitFeedback sends them: File0, File1... on the API host.
            var request = AsTheScreensPost("api/v1/pay/feedback/img");
            var form = new MultipartFormDataContent($"{Guid.NewGuid():N}");
            for (int i = 0; i < files.Length; i++)
            {
                form.Add(new StreamContent(File.OpenRead(files[i])), $"File{i}", Path.GetFileName(files[i]));
            }
            request.Content = form;
            List<long> ids;
            using (var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri(ApiBasic.BuilderDefaultHost()) })
            {
                var reply = JsonConvert.DeserializeObject<ApiResultBasic<List<ResultModel>>>(await (await client.SendAsync(request)).Content.ReadAsStringAsync());
                ids = reply.Data.Select(m => m.Id).ToList();
            }

            Assert.True((await SendFeedback("上传很慢", 300, ids)).IsSuccess());
            // Pictures that were not uploaded by this user are refused, and nothing is kept.
            Assert.Equal(2, (await SendFeedback("再试", 100, new List<long> { ids.Max() + 100 })).Code);

            var kept = (JArray)StubGet("stub/feedbacks?username=clientfeedback");
            var feedback = kept.Single();
            Assert.Equal("上传很慢", (string)feedback["context"]);
            Assert.Equal(300, (int)feedback["grade"]);
            Assert.Equal(new[] { "a.png:1000", "b.jpg:2000" }, feedback["images"].Select(m => m["name"] + ":" + m["size"]));
        }

        private JArray Push(string action, object data)
        {
            var body = JsonConvert.SerializeObject(new { username = "client-ws", controller = "notify", action, data });
            return (JArray)JObject.Parse(service.Post("stub/push", body))["data"];
        }

        [Fact]
        public void BalanceAndLevelPushesReachTheirEvents()
        {
            var raised = new List<string>();
            EventHandler<long> video = (s, e) => raised.Add("video balance " + e);
            EventHandler<long> picture = (s, e) => raised.Add("picture balance " + e);
            EventHandler<IVLevelChanged> videoLevel = (s, e) => raised.Add("video level " + ((LevelChangedModel)e).VideoLevel);
            EventHandler<IPLevel2Changed> pictureLevel2 = (s, e) => raised.Add("picture level2 " + ((LevelChangedModel)e).PictureLevel2);
            NotifyController.VideoBalanceChanged += video;
            NotifyController.PictureBalanceChanged += picture;
            NotifyController.VideoLevelChanged += videoLevel;
            NotifyController.PictureLevel2Changed += pictureLevel2;
            try
            {
                ControllerBasic.BeginClient(new Dictionary<string, string> { ["username"] = "client-ws", ["userid"] = "1", ["appversion"] = "1.0.0" });
                // Pushed again until the client has connected.
                var replies = Push("user.balance", new { BalanceVideo = 1200 });
                for (var until = DateTime.Now.AddSeconds(20); replies.Count == 0 && DateTime.Now < until;)
                {
                    Thread.Sleep(200);
                    replies = Push("user.balance", new { BalanceVideo = 1200 });
                }
                Assert.Equal(0, (int)replies.Single()["error"]);
                // An absent balance raises nothing, a zero one is raised.
                Push("user.balance", new { BalancePicture = 0 });
                // The level kind follows IsOldLevel and the app type.
                Push("user.level", new { AppType = 0, IsOldLevel = true, VideoLevel = 5 });
                Push("user.level", new { AppType = 1, IsOldLevel = false, PictureLevel2 = 3 });

                Assert.Equal(new[] { "video balance 1200", "picture balance 0", "video level 5", "picture level2 3" }, raised);
            }
            finally
            {
                NotifyController.VideoBalanceChanged -= video;
                NotifyController.PictureBalanceChanged -= picture;
                NotifyController.VideoLevelChanged -= videoLevel;
                NotifyController.PictureLevel2Changed -= pictureLevel2;
                // Ends the client.
                service.Post("stub/push", JsonConvert.SerializeObject(new { username = "client-ws", controller = "kill", action = "WebSocket" }));
            }
        }

        [Fact]
        public void AchievementsShowTheListedOnesAndCompletedOnesTakenOff()
        {
            long now = 1700000000;
            var items = new List<AAchItem>
            {
                new AAchItem { Id = 1, Name = "渲染10次", Status = 1, rewards = new List<AReward> { new AReward { Name = "体验卡" }, new AReward { Name = "优惠券" } } },
                new AAchItem { Id = 2, Status = 1, End_Time = now - 1 },
                new AAchItem { Id = 3, Status = 0 },
                new AAchItem { Id = 4, Status = 0 },
                new AAchItem { Id = 5, Status = 1, End_Time = now - 1 },
            };
            var infos = new Dictionary<string, AchieveInfoItem>
            {
                ["1"] = new AchieveInfoItem { Cond = new AchieveCondModel { Check = new AchieveCheckModel { Attr = new AttributeCheckModel { Count = new AttributeModel { Value = 10 }, Current = new AttributeModel { Value = 3 } } } } },
                ["4"] = new AchieveInfoItem { Completed = true, Reward_Claimed = true },
                ["5"] = new AchieveInfoItem { Completed = true },
            };

            var list = AchievementVM.BuildList(items, infos, now);

            Assert.Equal(new long[] { 1, 2, 4, 5 }, list.Select(m => m.Id));
            Assert.Equal(new[] { 3, 4, 2, 1 }, list.Select(m => m.Status));
            Assert.Equal("未达成 3/10", list[0].StatusText);
            Assert.Equal("体验卡、优惠券", list[0].RewardText);
            Assert.True(list[3].CanClaim);
        }
    }
}
