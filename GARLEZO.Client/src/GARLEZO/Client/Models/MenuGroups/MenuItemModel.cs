using System.Windows.Media;

namespace GARLEZO.Client.Models.MenuGroups
{
    /// <summary>
    /// A child entry of a left-menu group. LeftMenuGroupUC builds a page, link or action button
    /// from the derived models; the main windows' hidden callbacks match entries by Title or Name.
    /// </summary>
    public class MenuItemModel
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public Geometry Icon { get; set; }
        /// <summary>
        /// When set, the entry is shown only if the user has this prop key status.
        /// </summary>
        public string TestPropKey { get; set; }
    }
}
