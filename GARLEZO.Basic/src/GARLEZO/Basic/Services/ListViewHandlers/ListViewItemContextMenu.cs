/*
 * Routes right-click and double-click actions on list items to handlers registered per ListView in
 * two static maps. Registering stores a handler against a ListView and replaces any earlier one
 * for that action. The item-level entry points walk up the visual tree from the clicked
 * ListViewItem to the ListView that holds it. They then call that list's handler with the list and
 * the item. Items with no ListView ancestor, and lists with no handler, are ignored.
 */
namespace GARLEZO.Basic.Services.ListViewHandlers
{
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Windows.Media;
    using System.Windows;

    public class ListViewItemContextMenu
    {
        static Dictionary<ListView, ListViewEventHandler> rightMouseClickEventMap = new Dictionary<ListView, ListViewEventHandler>();
        static Dictionary<ListView, ListViewEventHandler> doubleMouseClickEventMap = new Dictionary<ListView, ListViewEventHandler>();

        public static void RegisterContentMenuOpenning(ListView lv, ListViewEventHandler contextMenuOpen)
        {
            // A null list or null handler is ignored, and any earlier registration for that list
            // stays in place.
            if (lv == null || contextMenuOpen == null)
                return;
            rightMouseClickEventMap[lv] = contextMenuOpen;
        }

        public static void DoubleClickR(ListViewItem item)
        {
            var listView = GetListView(item);
            if (listView == null)
                return;
            if (doubleMouseClickEventMap.ContainsKey(listView))
                doubleMouseClickEventMap[listView](listView, item);
        }

        public static void RegisterMouseDoubleClick(ListView lv, ListViewEventHandler doubleClick)
        {
            if (lv == null || doubleClick == null)
                return;
            doubleMouseClickEventMap[lv] = doubleClick;
        }

        private static ListView GetListView(ListViewItem item)
        {
            if (item == null)
                return null;
            DependencyObject temp = item;
            // The walk starts at the parent, so the item itself is never matched. It ends at the
            // first ListView ancestor, or returns null at the root of the tree.
            do
            {
                temp = VisualTreeHelper.GetParent(temp);
                if (temp == null)
                    return null;
            } while (!(temp is ListView));
            return temp as ListView;
        }

        public static void ContextMenuOpenningR(ListViewItem item)
        {
            var listView = GetListView(item);
            if (listView == null)
                return;
            if (rightMouseClickEventMap.ContainsKey(listView))
                rightMouseClickEventMap[listView](listView, item);
        }
    }
}
