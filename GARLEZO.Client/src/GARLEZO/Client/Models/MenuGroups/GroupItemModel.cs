using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace GARLEZO.Client.Models.MenuGroups
{
    /// <summary>
    /// A left-menu group: its header switches to UCType's page, runs ClickEvent, or else only
    /// shows and hides its Children. Child entries written in XAML go into Children.
    /// </summary>
    [ContentProperty("Children")]
    public class GroupItemModel
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public Geometry Icon { get; set; }
        public Type UCType { get; set; }
        public Action ClickEvent { get; set; }
        /// <summary>
        /// When set, the group is shown only if the user has this prop key status.
        /// </summary>
        public string TestPropKey { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Removes the header when none of its children are shown.
        /// </summary>
        public bool ChildrenEmptyRemoveThis { get; set; }
        public List<MenuItemModel> Children { get; set; } = new List<MenuItemModel>();
    }
}
