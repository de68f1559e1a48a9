using System;

namespace GARLEZO.Client.Models.MenuGroups
{
    /// <summary>
    /// An entry that switches the content panel to a page of UserControlType.
    /// </summary>
    public class MenuItem2UCModel : MenuItemModel
    {
        public Type UserControlType { get; set; }
        /// <summary>
        /// Shown after the title of the menu button, e.g. a badge.
        /// </summary>
        public object Tail { get; set; }
    }
}
