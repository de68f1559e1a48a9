/*
 * Forwards double-clicks on items of the ListView named lstCams to a settable static callback,
 * which receives the list and the clicked item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.RenderConfig.Commons.Themes
{
    public partial class RenderConfigStyles : ResourceDictionary
    {
        /// <summary>
        /// 双击操作。
        /// 参一，所属的ListView；
        /// 参二，被双击的ListViewItem。
        /// </summary>
        public static Action<ListView, ListViewItem> DoubleClick { get; set; }


        /// <summary>
        /// 双击列表项，切换机位。
        /// lstCams_lvi_doubledclick
        /// </summary>
        private void ListViewItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;

            var lv = ItemsControl.ItemsControlFromItemContainer(item) as ListView;

            // Double-clicks in any other list view are ignored. DoubleClick must be assigned
            // before a double-click happens.
            if (lv.Name == "lstCams")
            {
                DoubleClick.Invoke(lv, item);
            }
        }
    }
}
