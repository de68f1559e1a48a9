namespace GARLEZO.Client.Models.MenuGroups
{
    /// <summary>
    /// Lets a client hide menu entries by its own rules; CalcHidden returns true to hide one.
    /// </summary>
    public interface IMenuItemModelHiddenCallback
    {
        bool CalcHidden(MenuItemModel model);
    }
}
