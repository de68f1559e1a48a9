namespace GARLEZO.Client.Models.MenuGroups
{
    /// <summary>
    /// An entry that opens Url in the browser.
    /// </summary>
    public class MenuItem2LinkModel : MenuItemModel
    {
        public string Url { get; set; }
    }
}
