namespace GARLEZO.Basic.Models.Themes
{
    /// <summary>
    /// A theme of the client, as the service's theme list (theme-video.json, theme-pictures.json)
    /// holds it.
    /// </summary>
    public class ThemeConfigModel
    {
    }
}
