/*
 * Keeps the vertical scroll positions of a group of ListViews in step. When the host control
 * becomes visible, the ScrollViewer at the top of each list's template is found and hooked. Every
 * hooked viewer is then mapped to the group's shared list. Scrolling any one of them sets the same
 * vertical offset on all the others in its group.
 */
using System;
using System.Threading.Tasks;

namespace GARLEZO.Basic.Services.ListViewHandlers
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Media;

    public static  class ListViewScroll
    {
        static Dictionary<ScrollViewer, List<ScrollViewer>> AllMap = new Dictionary<ScrollViewer, List<ScrollViewer>>();

        /// <param name="uc">The uc.</param>
        /// <param name="listViews">The list views.</param>
        public static async void ScrollV(this UserControl uc, List<ListView> listViews)
        {
            // Polls every 50 ms until the control is shown, because the template's visual children
            // exist only once it has been applied. Being async void, the method returns to its
            // caller at the first await.
            while (!uc.IsVisible)
                await Task.Delay(50);
            var curScrollViewerList = new List<ScrollViewer>();
            foreach (var listView in listViews)
            {
                // Expects the ScrollViewer as the first child of the template's root element. A
                // list whose template has another shape is skipped.
                if (VisualTreeHelper.GetChildrenCount(listView) > 0)
                {
                    var templateRoot = VisualTreeHelper.GetChild(listView, 0);
                    if (VisualTreeHelper.GetChildrenCount(templateRoot) > 0)
                    {
                        var firstChild = VisualTreeHelper.GetChild(templateRoot, 0);
                        if (firstChild != null)
                        {
                            var sv = firstChild as ScrollViewer;
                            if (sv != null)
                            {
                                sv.ScrollChanged += Sv_ScrollChanged;
                                curScrollViewerList.Add(sv);
                            }
                        }
                    }
                }
            }
            // The map entries are written right after hooking with no await in between, so no
            // ScrollChanged can arrive before its sender has an entry.
            if (curScrollViewerList.Count == 0) return;
            foreach (var item in curScrollViewerList)
                AllMap[item] = curScrollViewerList;
        }

        private static void Sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var uiObject = sender as ScrollViewer;
            foreach (var item in AllMap[uiObject])
            {
                // The sender is skipped, and only the vertical offset is copied, so horizontal
                // scrolling stays independent per list.
                if (item != uiObject)
                    item.ScrollToVerticalOffset(uiObject.VerticalOffset);
            }
        }
    }
}
