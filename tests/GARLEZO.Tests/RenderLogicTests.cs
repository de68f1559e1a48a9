using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.ExtFileHandlers;
using GARLEZO.Renders.Services.TimeSpans;
using GARLEZO.Renders.WebItems.Profiles;
using GrossCalcerShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace GARLEZO.Tests
{
    public class RenderLogicTests
    {
        static readonly List<GrossModel> Tiers = new List<GrossModel>
        {
            new GrossModel { PixelTotalMBegin = 0, PixelTotalMEnd = 10, PriceCR = 101, PriceVR = 200 },
            new GrossModel { PixelTotalMBegin = 10, PixelTotalMEnd = 50, PriceCR = 80, PriceVR = 150 },
            new GrossModel { PixelTotalMBegin = 50, PixelTotalMEnd = 0, PriceCR = 60, PriceVR = 120 },
        };

        [Fact]
        public void CameraPriceFollowsTheTierOfItsPixelCount()
        {
            GrossCalcer.defGrossList = Tiers;

            Assert.Equal(1800, GrossCalcer.CalcGross(4000, 3000, RenderCate.VR));
            // 10 M is the top of the first tier; just above it the second tier applies.
            Assert.Equal(1010, GrossCalcer.CalcGross(4000, 2500, RenderCate.CR));
            Assert.Equal(800, GrossCalcer.CalcGross(4000, 2501, RenderCate.CR));
            Assert.Equal(6000, GrossCalcer.CalcGross(10000, 10000, RenderCate.CR));
            // Half a cent rounds up: 0.5 M at 101.
            Assert.Equal(51, GrossCalcer.CalcGross(1000, 500, RenderCate.CR));
            Assert.Equal(0, GrossCalcer.CalcGross(4000, 3000, RenderCate.FS));
        }

        [Fact]
        public void PriceTableNamesEachTier()
        {
            GrossCalcer.defGrossList = Tiers;

            var rows = GrossCalcer.GetPriceList();
            Assert.Equal(new[] { "", "像素≤10M", "10M＜像素≤50M", "像素＞50M" }, rows.Select(r => r.PixelTitle));
            Assert.Equal("2元/M", rows[1].VR);
            Assert.Equal("1.01元/M", rows[1].CR);
            Assert.Equal("1.5元/M", rows[2].VR);

            // A single tier is shown without the header row.
            GrossCalcer.defGrossList = new List<GrossModel> { new GrossModel { PriceCR = 150, PriceVR = 150 } };
            var single = Assert.Single(GrossCalcer.GetPriceList());
            Assert.Equal("像素", single.PixelTitle);
        }

        [Fact]
        public void PickedMonthFillsThePayListQuery()
        {
            var items = TimeSpanBuilder.Build(new DateTime(2024, 6, 10, 12, 0, 0), 2023, 11);
            Assert.Equal(new[] { "实时", "本月历史", "2024年", "2023年" }, items.Select(i => i.Content));
            Assert.Equal(new[] { "2024-05", "2024-04", "2024-03", "2024-02", "2024-01" }, items[2].Children.Select(i => i.Content));
            Assert.Equal(new[] { "2023-12", "2023-11" }, items[3].Children.Select(i => i.Content));

            var query = new GetPayListItem { SendData = new DatatablesSenderModel { Columns = new List<ColumnModel>() } };
            items[3].Children[1].FillPageItem(query, "time");
            Assert.Equal("api/v1/pay/payrecord/datatables/202311", query.Url);
            Assert.Equal(2023, query.Year);
            Assert.Equal(11, query.Month);
            Assert.Empty(query.SendData.Columns);
        }

        [Fact]
        public void PickerFollowsTheGivenDateAndTheAccountsBeginMonth()
        {
            // In the first days of a month, last month of the given date points at the pending bill.
            var items = TimeSpanBuilder.Build(new DateTime(2024, 3, 2), 2019, 5);
            Assert.Equal("2024年", items[2].Content);
            Assert.Equal(TimeSpanBuilder.LastMonthLessDay5, items[2].Children[0].UrlSub);
            // "2019 and before" stays for an account that began during 2019.
            Assert.Equal("/2019", items.Last().UrlSub);

            // An account that began this month has no last month to mark.
            items = TimeSpanBuilder.Build(new DateTime(2024, 3, 2), 2024, 3);
            Assert.Equal(new[] { "实时", "本月历史" }, items.Select(i => i.Content));
        }

        static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garlezo-ext-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string Write(string dir, string name, string text = "x")
        {
            var path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ImageListBringsItsExistingFramesNewestFirst()
        {
            var dir = NewFolder();
            Write(dir, "f1.png");
            var newer = Write(dir, Path.Combine("b", "f2.png"));
            var older = Write(dir, Path.Combine("a", "f2.png"));
            File.SetLastWriteTime(older, DateTime.Now.AddDays(-1));
            var ifl = Write(dir, "seq.ifl", "f1.png\r\n\r\nmissing.png\r\nb\\f2.png\r\na/f2.png\r\n");
            var pairs = new Dictionary<string, DateTime>();
            var files = new Dictionary<string, string>();
            var renames = new Dictionary<string, string>();

            MakeUpFiles.AddAndHandleFile(ifl, pairs, files, "task.ifl", renames);

            Assert.Equal(new[] { "f1.png", "f2.png", "task.ifl" }, files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(newer, files["f2.png"]);
            Assert.Equal(ifl, files["task.ifl"]);
            Assert.Equal("task.ifl", renames[ifl]);
        }

        [Fact]
        public void CacheDescriptionBringsItsChannelFiles()
        {
            var dir = NewFolder();
            foreach (var name in new[] { "clothShapeFrame1.mc", "clothShapeFrame2.mc", "clothShape.mcx", "hairShapeFrame1.mc", "notes.txt" })
            {
                Write(dir, name);
            }
            var xml = Write(dir, "clothShape.xml", "<?xml version=\"1.0\"?><Autodesk_Cache_File><cacheType Type=\"OneFilePerFrame\" Format=\"mcc\"/>"
                + "<Channels><channel0 ChannelName=\"clothShape\" ChannelType=\"FloatVectorArray\"/></Channels></Autodesk_Cache_File>");
            var files = new Dictionary<string, string>();

            MakeUpFiles.AddAndHandleFile(xml, new Dictionary<string, DateTime>(), files, null, new Dictionary<string, string>());

            Assert.Equal(new[] { "clothShape.mcx", "clothShape.xml", "clothShapeFrame1.mc", "clothShapeFrame2.mc" },
                files.Keys.OrderBy(k => k, StringComparer.Ordinal));
        }
    }
}
