using GARLEZO.Pictures.RenderConfig;
using GARLEZO.Render.Shared.Models;
using GARLEZO.RenderConfig.Commons;
using GrossCalcerShared;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Xunit;

namespace GARLEZO.Tests
{
    /// <summary>
    /// The render-config program with the 3ds Max plugin played by MaxPluginPeer. App's
    /// handlers and MainWindow touch WPF, so the tests run what lies beneath them: RenderPipe,
    /// SceneInfo (the scene shown, the choices submitted and kept) and RenderConfigModel.
    /// </summary>
    public class RenderConfigTests
    {
        static CacheTree Scene(string maxFilePath)
        {
            var tree = new CacheTree();
            tree.Add("main", "soft", "3ds Max 2020");
            tree.Add("main", "plugin", "corona");
            tree.Add("main", "pluginShow", "CR");
            tree.Add("main", "width", "1920");
            tree.Add("main", "height", "1080");
            tree.Add("main", "maxWidth", "32768");
            tree.Add("main", "maxHeight", "32768");
            tree.Add("main", "maxFilePath", maxFilePath);
            tree.Add("cama", "0-name", "PhysCamera001");
            tree.Add("cama", "0-info", "3000*1000*0");
            tree.Add("cama", "1-name", "PhysCamera002");
            tree.Add("cama", "1-info", "3000*1000*0");
            tree.Add("cama", "2-name", "PhysCamera003");
            tree.Add("cama", "2-info", "3000*1000*0");
            return tree;
        }

        [Fact]
        public void PluginSessionArrivesInOrderAndTheRepliesReachThePlugin()
        {
            var id = Guid.NewGuid().ToString("N");
            // App uses RenderPipe.Current; an own instance keeps this apart from RenderPipeTests.
            var pipe = new RenderPipe();
            var arrived = new BlockingCollection<Tuple<string, object>>();
            pipe.ReceiveMsg += (s, e) => arrived.Add(Tuple.Create(e.EventName, (object)e.Arg));
            pipe.ReceiveTextMsg += (s, e) => arrived.Add(Tuple.Create(e.Arg.P1, (object)e.Arg.P2));
            pipe.WaitForConnection("Pictures", id);

            using (var plugin = new MaxPluginPeer("Pictures", id))
            {
                plugin.Send("basics", Scene(@"D:\scenes\a.max"));
                Assert.True(arrived.TryTake(out var basics, 5000));
                Assert.Equal("basics", basics.Item1);
                var scene = SceneInfo.Read((ICacheTree)basics.Item2);
                Assert.Equal(1920, scene.Width);
                Assert.Equal(32768, scene.MaxHeight);
                Assert.Equal(RenderCate.CR, scene.RenderCate);
                Assert.Equal(new[] { "PhysCamera001", "PhysCamera002", "PhysCamera003" }, scene.Cameras.Values.Select(m => m.Name));
                Assert.False(scene.Cameras["0"].IsChangedResolution);

                // The user submits two cameras in night mode.
                pipe.Send("submit", scene.ToSubmitTree(1600, 900, true, new[] { scene.Cameras["0"], scene.Cameras["2"] }));
                var submit = plugin.Read();
                Assert.Equal("submit", submit.Item1);
                var choices = CacheTree.LoadFromJsonText(submit.Item2);
                Assert.Equal("1", choices.GetValue("main", "nightMode"));
                Assert.Equal(new[] { "PhysCamera001", "1600*900*0", "", "PhysCamera003", "1600*900*0", "" }, choices.GetAllValues("cama"));

                plugin.SendText("status", "hode");
                var node = new CacheTree();
                node.Add("message", "0", "Box001");
                node.Add("message", "1", "Plane002");
                plugin.Send("node message", node);
                plugin.SendText("status", "submitStart");
                plugin.SendText("status", "submitEnd");

                var got = Enumerable.Range(0, 4).Select(_ => arrived.TryTake(out var m, 5000) ? m : null).ToList();
                Assert.Equal(new[] { "status", "node message", "status", "status" }, got.Select(m => m?.Item1));
                Assert.Equal(new[] { "hode", "submitStart", "submitEnd" }, got.Where(m => m.Item1 == "status").Select(m => (string)m.Item2));
                Assert.Equal(new[] { "Box001", "Plane002" }, ((ICacheTree)got[1].Item2).GetAllValues("message"));

                // The node dialog's answer goes back under the message's event name.
                pipe.SendTextMsg("node message", MessageResult.Continue.ToString());
                Assert.Equal(Tuple.Create("node message", "Continue"), plugin.Read());
            }
        }

        [Fact]
        public void CameraEditsAndSettingsReadBackOnTheNextStart()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garlezo-renderconfig-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var lastPath = Path.Combine(dir, "last.json");
            var configPath = Path.Combine(dir, "config.json");

            var scene = SceneInfo.Read(Scene(@"D:\scenes\a.max"));
            // CamModifyWnd's save on several cameras: size and note go to each of them.
            // Resolution is a System.Windows.Size (WindowsBase, which the tests do not reference).
            var resolution = typeof(CamVM).GetProperty("Resolution");
            foreach (var cam in new[] { scene.Cameras["0"], scene.Cameras["1"] })
            {
                cam.IsChangedResolution = true;
                resolution.SetValue(cam, Activator.CreateInstance(resolution.PropertyType, 800.0, 600.0));
                cam.Note = "近景";
            }
            var submitted = scene.ToSubmitTree(1600, 900, true, scene.Cameras.Values);
            Assert.Equal("800*600*1", submitted.GetValue("cama", "1-info"));
            Assert.Equal("1600*900*0", submitted.GetValue("cama", "2-info"));

            // MainWindow.SaveLastConfig, then App on "submitEnd".
            submitted.SaveCacheToJson(lastPath);
            File.WriteAllText(configPath, JsonConvert.SerializeObject(new RenderConfigModel { NightTip = false, IsNightMode = true }));

            var config = RenderConfigModel.Load(configPath);
            Assert.False(config.NightTip);
            Assert.True(config.IsNightMode);
            Assert.True(RenderConfigModel.Load(Path.Combine(dir, "none.json")).NightTip);

            // The same scene file (Windows paths ignore case) gets its cameras back.
            var again = SceneInfo.Read(Scene(@"d:\Scenes\A.max"));
            Assert.Equal(new[] { "0", "1", "2" }, again.Restore(CacheTree.LoadCacheFromJson(lastPath)));
            Assert.Equal(1600, again.Width);
            Assert.Equal(new[] { "PhysCamera001", "800*600*1", "近景", "PhysCamera002", "800*600*1", "近景", "PhysCamera003", "1280*720*0", "" },
                again.ToSubmitTree(1280, 720, false, again.Cameras.Values).GetAllValues("cama"));

            var other = SceneInfo.Read(Scene(@"D:\scenes\b.max"));
            Assert.Empty(other.Restore(CacheTree.LoadCacheFromJson(lastPath)));
            Assert.Equal(1920, other.Width);
            Assert.False(other.Cameras["0"].IsChangedResolution);
        }
    }
}
