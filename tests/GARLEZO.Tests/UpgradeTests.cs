using GARLEZO.Basic;
using GARLEZO.Basic.Services.Upgrade;
using GARLEZO.Basic.Services.WebApis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GARLEZO.Tests
{
    [Collection("StandIn")]
    public class UpgradeTests : IClassFixture<StandInService>
    {
        private readonly StandInService service;

        public UpgradeTests(StandInService service)
        {
            this.service = service;
        }

        private static List<UpgradeService.PluginUpdateEventArgs> CheckPlugins(int appType, int pluginType, int expected)
        {
            var found = new BlockingCollection<UpgradeService.PluginUpdateEventArgs>();
            EventHandler<UpgradeService.PluginUpdateEventArgs> handler = (s, e) => found.Add(e);
            UpgradeService.PluginUpdateAvailable += handler;
            try
            {
                UpgradeService.CheckPluginUpgrade(appType, pluginType);
                var list = new List<UpgradeService.PluginUpdateEventArgs>();
                // With none expected, a short wait shows that nothing arrives.
                var wait = expected == 0 ? TimeSpan.FromSeconds(3) : TimeSpan.FromSeconds(20);
                while (list.Count < Math.Max(expected, 1) && found.TryTake(out var item, wait))
                {
                    list.Add(item);
                }
                return list;
            }
            finally
            {
                UpgradeService.PluginUpdateAvailable -= handler;
            }
        }

        [Fact]
        public void PluginCheckReportsTheNewestReleaseOfEachPluginOfTheApp()
        {
            service.Post("stub/versions", @"[
                {""type"":3,""apptype"":2,""software"":""max.plugin"",""version"":""1.0.0"",""file"":""a.zip""},
                {""type"":3,""apptype"":2,""software"":""max.plugin"",""version"":""1.2.0"",""file"":""b.zip""},
                {""type"":3,""apptype"":2,""software"":""max.plugin"",""version"":""1.3.0"",""testmode"":true},
                {""type"":3,""apptype"":2,""software"":""maya.plugin"",""version"":""2.0.0""},
                {""type"":3,""apptype"":1,""software"":""other.plugin"",""version"":""9.0.0""}]");

            var found = CheckPlugins(2, 3, 2).ToDictionary(m => m.PluginUpdate.Software, m => m.PluginUpdate);

            Assert.Equal(new[] { "max.plugin", "maya.plugin" }, found.Keys.OrderBy(m => m));
            Assert.Equal(new Version(1, 2, 0), found["max.plugin"].Version);
            Assert.Equal("b.zip", found["max.plugin"].File);
        }

        [Fact]
        public async Task UpgradeListHoldsTheClientTypeNewestFirstWithTheStoredLevel()
        {
            service.Post("stub/versions", @"[
                {""type"":6,""version"":""1.9.0""},
                {""type"":6,""version"":""1.10.0"",""must"":true},
                {""type"":6,""version"":""2.0.0"",""level"":""vip""},
                {""type"":7,""version"":""5.0.0""}]");
            LocalStorage.LoginComplate("upgrade-user", "", false);
            LocalStorage.GetLoginModel().Properties = new Dictionary<string, string> { ["level"] = "vip" };

            var result = await new GetUpgradeItem(6).StartAsync();
            LocalStorage.GetLoginModel().Properties = null;
            var plain = await new GetUpgradeItem(6).StartAsync();

            Assert.Equal(new[] { "2.0.0", "1.10.0", "1.9.0" }, result.Data.Select(m => m.Version.ToString()));
            Assert.True(result.Data[1].IsMust);
            Assert.Equal(new[] { "1.10.0", "1.9.0" }, plain.Data.Select(m => m.Version.ToString()));
        }
    }
}
