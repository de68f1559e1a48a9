using GARLEZO.Basic.Services.Languages;
using System.Linq;
using Xunit;

namespace GARLEZO.Tests
{
    public class LanguageTests
    {
        [Theory]
        // A format key with the number of arguments its callers pass to string.Format.
        [InlineData("App.NotifyTooltipFormat", 3)]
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
