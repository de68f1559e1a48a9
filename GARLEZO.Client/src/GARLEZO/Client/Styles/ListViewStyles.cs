/*
 * Code-behind handlers for the list view resource dictionary. Item events are resolved to their
 * ListViewItem and either forwarded to ListViewItemContextMenu or turned into IsMouseOver and
 * IsMouseSelected flags on CanMouseOverVM view models, so that at most one item in a list carries
 * each flag. Column header clicks toggle the sort direction of a KxGridViewColumn and clear the
 * direction on every other sorted column of the same header row.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Services.ListViewHandlers;
using GARLEZO.Basic.Services.Shell;
using GARLEZO.Basic.ViewModels;
using GARLEZO.Basic.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GARLEZO.Client.Styles
{
    public partial class ListViewStyles : ResourceDictionary
    {
        private void ListViewItemContexntOpenning(object sender, ContextMenuEventArgs args)
        {
            // The sender sits inside the item's template, so its TemplatedParent is the
            // ListViewItem the menu belongs to.
            ListViewItemContextMenu.ContextMenuOpenningR((sender as FrameworkElement).TemplatedParent as ListViewItem);
        }

        private void ListViewItemLButtonDown(object sender, MouseButtonEventArgs args)
        {
            // Only a second click in quick succession counts; single clicks fall through to normal
            // selection.
            if (args.ClickCount == 2)
            {
                ListViewItemContextMenu.DoubleClickR((sender as FrameworkElement).TemplatedParent as ListViewItem);
            }
        }

        /// <summary>
        /// Header, ascending and descending buttons all toggle the direction the same way, so which
        /// one was pressed does not matter.
        /// </summary>
        private void OrderHeader_Click(object sender, RoutedEventArgs e)
        {
            ResetColumns(sender);
        }

        private void OrderAscBtn_Click(object sender, RoutedEventArgs args)
        {
            ResetColumns(sender);
        }
        private void OrderDescBtn_Click(object sender, RoutedEventArgs args)
        {
            ResetColumns(sender);
        }

        private void ResetColumns(object sender)
        {
            sender = (sender as FrameworkElement).TemplatedParent;
            if (sender is GridViewColumnHeader columnHeader && columnHeader.Column is KxGridViewColumn column)
            {
                // A null OrderType marks a column that cannot be sorted.
                if (!column.OrderType.HasValue)
                {
                    return;
                }
                // -1 becomes 1, and anything else (0 or 1) becomes -1. Example: an unsorted column
                // goes from 0 to -1, then 1, then -1 on further clicks.
                int orderType = column.OrderType == -1 ? 1 : -1;
                // The header is remembered so a later click on another column can reset this
                // header's Tag.
                column.ObjectHeader = columnHeader;
                column.OrderType = orderType;
                columnHeader.Tag = orderType;
                foreach (KxGridViewColumn col in (columnHeader.Parent as GridViewHeaderRowPresenter).Columns)
                {
                    // Only columns currently sorted are reset; unsortable columns keep their null
                    // OrderType.
                    if (col != column && col.OrderType != null && col.OrderType != 0)
                    {
                        col.OrderType = 0;
                        if (col.ObjectHeader != null)
                        {
                            col.ObjectHeader.Tag = 0;
                        }
                    }
                }
            }
        }

        private void ListViewItemMouseMove(object sender, MouseEventArgs args)
        {
            if (sender is ListViewItem)
            {
                ListViewItemMouseHandle(sender as ListViewItem, true);
            }
        }
        private void ListViewItemMouseLeave(object sender, MouseEventArgs args)
        {
            // Leaving an item clears only its own flag.
            if (sender is ListViewItem && (sender as ListViewItem).DataContext != null &&
                typeof(CanMouseOverVM).IsAssignableFrom((sender as ListViewItem).DataContext.GetType()))
            {
                ((sender as ListViewItem).DataContext as CanMouseOverVM).IsMouseOver = false;
            }
        }
        private void ListViewItemSelected(object sender, RoutedEventArgs e)
        {
            if (sender is ListViewItem)
            {
                ListViewItemSelectedHandle(sender as ListViewItem, true);
            }
        }

        private void ListViewItemUnselected(object sender, RoutedEventArgs e)
        {
            if (sender is ListViewItem)
            {
                ListViewItemSelectedHandle(sender as ListViewItem, false);
            }
        }
        /// <summary>
        /// Every item in the owning ListView must be a CanMouseOverVM, because the foreach casts
        /// each one. The item whose DataContext matches gets handle and all others get false.
        /// </summary>
        private void ListViewItemSelectedHandle(ListViewItem current, bool handle)
        {
            var ownerControl = ItemsControl.ItemsControlFromItemContainer(current);

            if (ownerControl == null || !(ownerControl is ListView))
                return;
            ListView listViewOwner = ownerControl as ListView;
            if (listViewOwner.Items == null)
                return;
            foreach (CanMouseOverVM item in listViewOwner.Items)
            {
                if (item == null)
                {
                    Logger.Error.Log("foreach item == null");
                }

                if (item == current.DataContext)
                {
                    item.IsMouseSelected = handle;
                }
                else
                {
                    item.IsMouseSelected = false;
                }
            }
        }

        private void ListViewItemMouseHandle(ListViewItem current, bool handle)
        {
            var ownerControl = ItemsControl.ItemsControlFromItemContainer(current);
            if (ownerControl == null || !(ownerControl is ListView))
                return;
            ListView listViewOwner = ownerControl as ListView;
            if (listViewOwner.Items == null)
                return;
            // The move handler always passes true, so the hovered item is set and every other item
            // is cleared.
            foreach (CanMouseOverVM item in listViewOwner.Items)
            {
                if (item == current.DataContext)
                {
                    item.IsMouseOver = handle;
                }
                else
                {
                    item.IsMouseOver = !handle;
                }
            }
        }
    }
}
