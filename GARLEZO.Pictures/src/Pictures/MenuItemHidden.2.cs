/*
 * Decides whether a left-menu item is hidden for the current user, where true means hidden. Items
 * are matched first by localized title and then by name, and the user's Type and companyid drive
 * the answer. Any item not matched stays visible.
 */
namespace GARLEZO.Pictures
{
    using System.Windows;
    using GARLEZO.Client.Models.MenuGroups;
    using GARLEZO.Basic.Services.Languages;
    using GARLEZO.Renders.Services.Extends;

    internal class MenuItemHidden :IMenuItemModelHiddenCallback
    {
        public bool CalcHidden(MenuItemModel model)
        {
            if (model.Title == LanguageS.GetConstText("LeftMenuGroup.Subuser"))
            {
                if (Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.企业版管理员账户 
                    || Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.管理员账户)
                {
                    return false;
                }
                //普通用户不可见
                return true;
            }
            //充值设置
            if (model.Title == LanguageS.GetConstText("LeftMenuGroup.Recharge"))
            {
                if (Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.子账户 
                    || Application.Current.GetApp().CurrentUser.Type == GARLEZO.Renders.WebItems.Profiles.UserType.企业版操作员账户)
                {
                    return true;
                }
                return false;
            }

            // A join-company item is hidden once the user has a non-zero companyid. A title match
            // above returns first, so this is reached only for items whose title matched neither
            // rule.
            if (model.Name == "miJoinCompany")
                return Application.Current.GetApp().CurrentUser.companyid != 0;
            else return false;
        }
    }
}
