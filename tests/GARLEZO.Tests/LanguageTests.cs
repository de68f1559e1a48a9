using GARLEZO.Basic.Services.Languages;
using System.Linq;
using Xunit;

namespace GARLEZO.Tests
{
    public class LanguageTests
    {
        [Theory]
        // Each format key with the number of arguments its callers pass to string.Format (or,
        // for PageSizeFormat, that ItemStringFormat supplies).
        [InlineData("App.NotifyTooltipFormat", 3)]
        [InlineData("FirstAdvert.AutoClosedTipFormat", 1)]
        [InlineData("NotifyList.TaskCompleteFormat", 1)]
        [InlineData("NotifyList.TaskDownloadCompleteFormat", 1)]
        [InlineData("Optional.Line_AutoFormat", 1)]
        [InlineData("PageSelector.PageSizeFormat", 1)]
        [InlineData("Register.VCodeContentFormat", 1)]
        [InlineData("TaskDetail.MissingFileCountFormat", 1)]
        [InlineData("TaskDetail.TitleFormat", 1)]
        [InlineData("TaskList.StatusFormat", 1)]
        [InlineData("UploadFile.ErrorFormat", 1)]
        [InlineData("UploadFile.ErrorFormat9", 1)]
        [InlineData("UserCenter.CouponUsedMoneyFormat", 1)]
        [InlineData("UserCenter.R_LV_FrameFormat", 1)]
        [InlineData("WebSite.NotStartToCopyTipFormat", 1)]
        [InlineData("WebSite.StartTipFormat", 1)]
        public void FormatTextTakesEveryArgumentItsCallersPass(string key, int argCount)
        {
            var text = LanguageS.GetConstText(key);
            Assert.NotEqual(key, text);

            var args = Enumerable.Range(0, argCount).Select(i => "<arg" + i + ">").ToArray();
            var shown = string.Format(text, args);

            Assert.All(args, a => Assert.Contains(a, shown));
        }
    }
}
