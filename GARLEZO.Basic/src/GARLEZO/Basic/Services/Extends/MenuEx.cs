/*
 * Fluent helpers that append a MenuItem to a Menu, ContextMenu or MenuItem and return that same
 * parent, so calls can be chained. The Language variants first resolve the header through
 * LanguageS.GetConstText. Every overload funnels into one private builder, and only the
 * ContextMenu language overload passes an icon and tag.
 */
using GARLEZO.Basic.Services.Languages;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Basic.Services.Extends
{
    public static class MenuEx
    {
        public static Menu AddItem(this Menu menu, string header, RoutedEventHandler click, object dc = null, string tooltip = null, bool isEnabled = true)
        {
            return (Menu)AddChildItemImpl(menu, header, dc, tooltip, click, isEnabled);
        }

        public static Menu AddItemLanguage(this Menu menu, string headerLanguageS, RoutedEventHandler click, object dc = null, string tooltip = null, bool isEnabled = true)
        {
            return (Menu)AddChildItemImpl(menu, LanguageS.GetConstText(headerLanguageS), dc, tooltip, click, isEnabled);
        }

        public static ContextMenu AddItem(this ContextMenu menu, string header, RoutedEventHandler click, object dc = null, string tooltip = null, bool isEnabled = true)
        {
            return (ContextMenu)AddChildItemImpl(menu, header, dc, tooltip, click, isEnabled);
        }

        public static ContextMenu AddItemLanguage(this ContextMenu menu, string headerLanguageS, RoutedEventHandler click, object dc = null, string tooltip = null, bool isEnabled = true, object icon = null, object tag = null)
        {
            return (ContextMenu)AddChildItemImpl(menu, LanguageS.GetConstText(headerLanguageS), dc, tooltip, click, isEnabled, icon, tag);
        }

        public static MenuItem AddItem(this MenuItem menu, string header, RoutedEventHandler click, object dc = null, string tooltip = null, bool isEnabled = true)
        {
            return (MenuItem)AddChildItemImpl(menu, header, dc, tooltip, click, isEnabled);
        }

        public static MenuItem AddItemLanguage(this MenuItem menu, string headerLanguageS, RoutedEventHandler click, object dc = null, string tooltip = null, bool isEnabled = true)
        {
            return (MenuItem)AddChildItemImpl(menu, LanguageS.GetConstText(headerLanguageS), dc, tooltip, click, isEnabled);
        }

        /// <summary>
        /// Returns the parent that was passed in, which is why each public overload can cast the
        /// result back to its own parent type.
        /// </summary>
        private static ItemsControl AddChildItemImpl(ItemsControl items, string header, object dc, string tooltip, RoutedEventHandler click, bool isEnabled, object icon = null, object tag = null)
        {
            var item = new MenuItem
            {
                Header = header,
                DataContext = dc,
                ToolTip = tooltip,
                Icon = icon,
                IsEnabled = isEnabled,
                Tag = tag,
            };
            // Disabled items normally show no tooltip; this turns it on only when there is tooltip
            // text to show.
            if (!isEnabled && !string.IsNullOrEmpty(tooltip))
            {
                ToolTipService.SetShowOnDisabled(item, true);
            }
            item.Click -= click;
            item.Click += click;
            // Items are appended, so they appear in the order the calls were made.
            items.Items.Add(item);
            return items;
        }
    }
}
