/*
 * Decides for each menu item whether it is hidden for the current user; true means hidden. The
 * sub-user group shows only to SubUser and Channel users, the recharge group is hidden from VIP
 * and User, the item named miJoinCompany is hidden once the user has a company, and every other
 * item stays visible.
 */
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Client.Models.MenuGroups;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Renders.WebItems.Profiles;
using System;
using System.Windows;

namespace GARLEZO.Pictures
{
    /// <summary>
    /// 全局菜单显示回调
    /// </summary>
    class MenuItemHidden : IMenuItemModelHiddenCallback
    {
        /// <summary>
        /// 综合各业务情况计算菜单是否应被隐藏
        /// </summary>
        /// <param name="model">菜单模型</param>
        /// <returns></returns>
        public bool CalcHidden(MenuItemModel model)
        {
            // Titles are compared with the text GetConstText returns for the key, so a title must
            // equal that text exactly to match.
            if (model.Title == LanguageS.GetConstText("LeftMenuGroup.Subuser"))
            {
                if (Application.Current.GetApp().CurrentUser.Type == UserType.SubUser
                    || Application.Current.GetApp().CurrentUser.Type== UserType.Channel)
                {
                    return false;
                }
                return true;
            }
            else if (model.Title == LanguageS.GetConstText("LeftMenuGroup.Recharge"))
            {
                if (Application.Current.GetApp().CurrentUser.Type == UserType.VIP
                    || Application.Current.GetApp().CurrentUser.Type == UserType.User)
                {
                    return true;
                }
                return false;
            }
            else if (model.Name == "miJoinCompany")
            {
                // companyid 0 leaves the join entry visible; any other value, such as 12, hides
                // it.
                return Application.Current.GetApp().CurrentUser.companyid != 0;
            }
            return false;
        }
    }
}
