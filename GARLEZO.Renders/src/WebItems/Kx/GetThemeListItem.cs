using GARLEZO.Basic.Models.Themes;
using GARLEZO.Basic.Models;
using GARLEZO.Basic.Services.App;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.Services.Extends;
using System.Collections.Generic;
using System.Windows;

namespace GARLEZO.Renders.WebItems.Kx
{
    /// <summary>
    /// Chooses its JSON file name once, in the constructor.
    /// </summary>
    internal class GetThemeListItem : ApiBasicItemResultData<List<ThemeConfigModel>>
    {
        public GetThemeListItem()
        {
            // With a Video client type this gives "theme-video.json". Any other type, including a
            // missing app, gives "theme-pictures.json".
            Url = "theme-" + (Application.Current?.GetApp()?.GetClientType() == ClientType.Video ? "video" : "pictures") + ".json";
        }
    }
}
