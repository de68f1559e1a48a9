using System;

namespace GARLEZO.Client.Models.MenuGroups
{
    /// <summary>
    /// An entry that runs ClickEvent when its button is clicked.
    /// </summary>
    public class MenuItem2ClickEventModel : MenuItemModel
    {
        public Action ClickEvent { get; set; }

        public void DoClick()
        {
            ClickEvent?.Invoke();
        }
    }
}
