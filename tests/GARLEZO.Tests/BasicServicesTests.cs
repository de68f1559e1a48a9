using Conditions.Model.Shared;
using Conditions.Run.Json.NET;
using GARLEZO.Basic;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Services.Optional;
using GARLEZO.Basic.Services.Third;
using GARLEZO.Render.Shared.Models;
using Newtonsoft.Json.Linq;
using SolreRa.Shared.Models;
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace GARLEZO.Tests
{
    public class TestOptional : Optional<TestOptional>
    {
        [OptionalProperty("folder", Default = "C:\\out")]
        public string DownloadDir { get => GetParamters<string>(); set => SetParamters(value); }

        [OptionalProperty("count", Default = 3L)]
        public int Threads { get => GetParamters<int>(); set => SetParamters(value); }
    }

    public class BasicServicesTests
    {
        [Fact]
        public void SettingSavedToCurrentIsReadBackFromItsFile()
        {
            var changed = new List<string>();
            EventHandler<GARLEZO.Basic.Services.Optional.PropertyChangedEventArgs> handler = (s, e) => changed.Add(e.PropertyName);
            TestOptional.PropertyChanged += handler;
            try
            {
                var dir = "D:\\renders\\" + Guid.NewGuid().ToString("N");
                var edit = TestOptional.Current.CopyEditObject();
                edit.DownloadDir = dir;
                edit.Threads = 8;
                edit.SaveToCurrent();

                var fromFile = new TestOptional();
                Assert.Equal(dir, fromFile.DownloadDir);
                Assert.Equal(8, fromFile.Threads);
                Assert.Equal(dir, TestOptional.Current.DownloadDir);
                Assert.Contains("DownloadDir", changed);

                // Current itself cannot be written, only through an edit copy.
                TestOptional.Current.DownloadDir = "E:\\other";
                Assert.Equal(dir, TestOptional.Current.DownloadDir);
            }
            finally
            {
                TestOptional.PropertyChanged -= handler;
            }
        }

        private static ConditionModel Leaf(string left, OperationCate op, string right, PropertyType type = PropertyType.Number)
        {
            return new ConditionModel
            {
                Check = new ConditionCheck
                {
                    Left = new ValueModel { VarV = new VariableModel { Key = "user", Props = left.Split('.').ToList(), Type = type } },
                    Right = new ValueModel { ConstV = right },
                    OperaCate = op
                }
            };
        }

        [Fact]
        public void ConditionsCompareUserValuesWithConstants()
        {
            ConditionService.RegConditionService<ConditionServiceJsonNet>();
            var map = new Dictionary<string, object> { ["user"] = JObject.Parse(@"{""level"":3,""name"":""kx_renders"",""vip"":{""days"":12},""tags"":[""a"",""b""]}") };
            var errors = new List<ConditionCheck>();

            Assert.True(ConditionService.CalcCondition(map, Leaf("level", OperationCate.GreaterThanOrEqual, "num:3"), ref errors), "case 1");
            Assert.False(ConditionService.CalcCondition(map, Leaf("vip.days", OperationCate.LessThan, "num:10"), ref errors), "case 2");
            Assert.True(ConditionService.CalcCondition(map, Leaf("name", OperationCate.StartWith, "txt:kx_", PropertyType.Text), ref errors), "case 3");
            Assert.True(ConditionService.CalcCondition(map, Leaf("level", OperationCate.InArray, "arrn:[1,3,5]"), ref errors), "case 4");
            Assert.True(ConditionService.CalcCondition(map, Leaf("tags", OperationCate.Has, "txt:b", PropertyType.Array), ref errors), "case 5");
            Assert.False(ConditionService.CalcCondition(map, Leaf("missing", OperationCate.Equal, "num:1"), ref errors), "case 6");

            // Numbers written with a dot read the same where the culture's decimal separator is a comma.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var price = new Dictionary<string, object> { ["user"] = JObject.Parse(@"{""price"":""2.5""}") };
                Assert.True(ConditionService.CalcCondition(price, Leaf("price", OperationCate.GreaterThan, "num:2.25", PropertyType.TextNumber), ref errors), "case 7");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ConditionTreesCombineAndOrAndListTheFailedChecks()
        {
            ConditionService.RegConditionService<ConditionServiceJsonNet>();
            var map = new Dictionary<string, object> { ["user"] = JObject.Parse(@"{""level"":2,""name"":""x""}") };
            var failing = Leaf("level", OperationCate.GreaterThan, "num:5");
            var passing = Leaf("name", OperationCate.Equal, "txt:x", PropertyType.Text);
            var errors = new List<ConditionCheck>();

            Assert.True(ConditionService.CalcCondition(map, new ConditionModel { Cate = ConditionCate.Or, Children = { failing, passing } }, ref errors));
            Assert.False(ConditionService.CalcCondition(map, new ConditionModel { Cate = ConditionCate.And, Children = { passing, failing } }, ref errors));
            Assert.Equal(new[] { failing.Check }, errors);
            Assert.True(ConditionService.CalcCondition(map, new ConditionModel { Cate = ConditionCate.And }, ref errors));
        }

        [Fact]
        public void LoggerWritesItsEntriesAndDictionary()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garlezo-log-" + Guid.NewGuid().ToString("N"));
            SolreRaConst.LogPath = dir;
            var recorder = LoggerRecorder.GetRecorder(false, "TestLogger", "unit");

            recorder.LogFast("upload block {0} done", new LoggerArgs(7, "上传"));

            var log = Path.Combine(dir, "unit." + DateTime.Now.ToString("yyyyMMdd") + ".klog");
            var bytes = File.ReadAllBytes(log);
            Assert.Equal(SolreRaConst.CurrentVersion, bytes[0]);
            Assert.Contains("7;上传", Encoding.UTF8.GetString(bytes));
            var dictionary = Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(dir, "unit.kdic")));
            Assert.Contains("upload block {0} done", dictionary);
            Assert.Contains("TestLogger", dictionary);
        }

        [Fact]
        public void HashesOfKnownInput()
        {
            var check = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal("CBF43926", CRC32Hash.GetCRC32(check));
            Assert.Equal("cbf43926", CRC32Hash.Getcrc32(check));
            var abc = Encoding.ASCII.GetBytes("abc");
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Hash.Hash(abc));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Hash.Hash(new MemoryStream(abc), false));
        }

        [Fact]
        public void CacheTreeRoundTripsThroughIniAndJson()
        {
            var tree = new CacheTree();
            tree.Add("main", "path", "C:\\scenes\\a b\\new.max");
            tree.Add("main", "note", "line1\nline2\\n");
            tree.Add("cama", " cam01 ", "=1920x1080");
            Assert.Equal(2, tree.Add("cama", "#comment", "x"));
            var ini = Path.GetTempFileName();
            var json = Path.GetTempFileName();

            tree.SaveCacheToIni(ini);
            tree.SaveCacheToJson(json);
            foreach (var loaded in new[] { CacheTree.LoadCacheFromIni(ini), CacheTree.LoadCacheFromJson(json) })
            {
                Assert.Equal("C:\\scenes\\a b\\new.max", loaded.GetValue("main", "path"));
                Assert.Equal("line1\nline2\\n", loaded.GetValue("main", "note"));
                Assert.Equal("=1920x1080", loaded.GetValue("cama", "cam01"));
                Assert.Equal(new[] { "main", "cama" }, loaded.GetSectionList());
            }
        }

        [Fact]
        public void LoginHistoryKeepsTheLastUserFirstWithItsRememberedPassword()
        {
            LocalStorage.LoginComplate("first-user", "secret", true);
            LocalStorage.LoginComplate("second-user", "", false);
            LocalStorage.LoginComplate("first-user", "secret2", false);

            var list = LocalStorage.GetLoginModelList();
            Assert.Equal("first-user", list[0].Username);
            Assert.Equal("secret2", list[0].GetRPassword());
            Assert.False(list[0].Auto);
            Assert.Equal("", list.First(m => m.Username == "second-user").GetRPassword());
            Assert.Equal(1, list.Count(m => m.Username == "first-user"));
        }

        [Fact]
        public void NotificationsPageNewestFirstAndDelete()
        {
            int count = 0;
            foreach (var old in LocalStorage.GetNotifyesFromPage(0, 1000, ref count))
            {
                LocalStorage.DelNotify(new List<long> { old.Id });
            }
            for (int i = 1; i <= 5; i++)
            {
                LocalStorage.AddNotify(new NotifyModel { Content = "n" + i, AddTime = 1000 + i, Type = 2 });
            }

            var page = LocalStorage.GetNotifyesFromPage(1, 2, ref count);
            Assert.Equal(5, count);
            Assert.Equal(new[] { "n3", "n2" }, page.Select(m => m.Content));

            LocalStorage.DelNotify(page.Select(m => m.Id).ToList());
            Assert.Equal(new[] { "n5", "n4", "n1" }, LocalStorage.GetNotifyesFromPage(0, 10, ref count).Select(m => m.Content));
            Assert.Equal(3, count);
        }

        [Fact]
        public void AddedNotificationIsHandedToTheOpenList()
        {
            var handed = new List<NotifyModel>();
            LocalStorage.NotifyAdded = handed.Add;
            try
            {
                var notify = new NotifyModel { Content = "done", AddTime = 2000, Type = 1 };
                LocalStorage.AddNotify(notify);
                Assert.Contains(notify, handed);
            }
            finally
            {
                LocalStorage.NotifyAdded = null;
            }
        }
    }
}
