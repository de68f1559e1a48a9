/*
 * Keeps the column layout, meaning width and visibility, of WPF GridView list views and of
 * DataTableViews in IRenderAppEx.UIConfigs.ListViewModels, keyed by the control's Name and matched
 * on column header or UKey. RegisterListViewColumns must run for a ListView first: it fills three
 * static maps, applies the saved widths, removes columns saved as hidden and creates missing
 * config entries. The context menu, HideColumn and ShowColumn index those maps and throw for a
 * view that was never registered. DataTableLoadColumnStatus does the loading and registering for
 * DataTableViews. SaveListViewColumns writes the current state of every registered view back to
 * the models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using GARLEZO.Renders.Models.Optionals;
using GARLEZO.Renders.Services.Extends;
using GARLEZO.Basic.Views;

namespace GARLEZO.Renders.Services.ListViewHandlers
{
    public static class ListViewColumnDef
    {
        /// <summary>
        /// Only updates a config entry that already exists; RegisterListViewColumns is what creates
        /// it. Saved columns still in the GridView are marked shown with their current width, and
        /// saved columns no longer in it, because they were hidden, are marked hidden and keep
        /// their old width.
        /// </summary>
        public static void SaveCurrent(ListView listView)
        {
            if (listView == null)
            {
                return;
            }
            var vName = listView.Name;
            var columns = (listView.View as GridView).Columns;
            var lvModel = IRenderAppEx.UIConfigs.ListViewModels.Find(m => m.Name == vName);
            if (lvModel != null)
            {
                foreach (var c in lvModel.Columns)
                {
                    bool isFind = false;
                    foreach (GridViewColumn column in columns)
                    {
                        if (column.Header is string && (column.Header as string) == c.Header)
                        {
                            c.Width = column.Width;
                            c.Show = true;
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        c.Show = false;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the whole saved column list from the view, replacing or adding the entry for
        /// its Name. Columns without a UKey are not saved. Show is copied only for hideable
        /// columns; for the others it keeps ListColumnModel's default.
        /// </summary>
        public static void SaveCurrent(DataTableView view)
        {
            if (view == null)
            {
                return;
            }
            var vName = view.Name;
            var cs = new List<ListColumnModel>();
            foreach (var item in view.Columns)
            {
                if (string.IsNullOrEmpty(item.UKey))
                {
                    continue;
                }
                var columnModel = new ListColumnModel()
                {
                    Header = item.UKey,
                    Width = item.Width,
                };
                if (ListViewColumnEx.GetCanHideShow(item))
                {
                    columnModel.Show = item.IsVisibility;
                }
                cs.Add(columnModel);

            }
            var lvModel2 = IRenderAppEx.UIConfigs.ListViewModels.Find(m => m.Name == vName);
            if (lvModel2 != null)
            {
                lvModel2.Columns = cs;
            }
            else
            {
                IRenderAppEx.UIConfigs.ListViewModels.Add(new ListViewModel()
                {
                    Name = vName,
                    Columns = cs,
                });
            }
        }

        /// <summary>
        /// Applies saved widths to every column that has a matching UKey, and saved visibility only
        /// to hideable ones. Columns missing from the config keep their current state.
        /// </summary>
        public static void DataTableLoadColumnStatus(DataTableView view)
        {
            var columns = view.Columns;
            var lvModel = IRenderAppEx.UIConfigs.ListViewModels.Find(m => m.Name == (view as FrameworkElement).Name);
            if (lvModel != null)
            {
                view.BeginChangeLayout();
                foreach (var c in columns)
                {
                    if (c.UKey == null)
                    {
                        continue;
                    }
                    var find = lvModel.Columns.Find(m => m.Header == c.UKey);
                    if (find != null)
                    {

                        if (c.IsVisibility != find.Show && ListViewColumnEx.GetCanHideShow(c))
                        {
                            c.IsVisibility = find.Show;
                        }
                        c.Width = find.Width;
                    }
                }
                view.CompleteChangeLayout();
            }
            // Registers the view even when no config exists yet. Another instance with the same
            // Name is replaced, so a re-created view is the one that gets saved.
            if (!dataTableViews.Contains(view))
            {
                dataTableViews.RemoveWhere(v => v.Name == view.Name);
                dataTableViews.Add(view);
            }
        }
        /// <summary>
        /// Headers of the hideable columns, in their original order; these become the context menu
        /// entries.
        /// </summary>
        private static Dictionary<ListView, List<Object>> ListViewHeaderMap = new Dictionary<ListView, List<Object>>();
        /// <summary>
        /// Every column header at registration, in original order, with a shown flag; ShowColumn
        /// uses it to find where a column goes back.
        /// </summary>
        private static Dictionary<ListView, List<HeaderTemp>> ListViewAllHeaderMap = new Dictionary<ListView, List<HeaderTemp>>();
        /// <summary>
        /// Maps each hideable header to its column object, so a column removed from the GridView
        /// can still be found and inserted again.
        /// </summary>
        private static Dictionary<ListView, Dictionary<Object, GridViewColumn>> ListViewHeaderPaireMap = new Dictionary<ListView, Dictionary<object, GridViewColumn>>();

        public static void RegisterListViewColumns(ListView listView)
        {
            if (listView.View is GridView)
            {
                // Only the first call for a given instance does anything; views that are not
                // GridViews are ignored.
                if (ListViewAllHeaderMap.ContainsKey(listView))
                {
                    return;
                }
                var columns = (listView.View as GridView).Columns;
                var CH = new List<Object>();
                var CH2 = new List<HeaderTemp>();
                //记录头与列，之后用于右键菜单
                Dictionary<Object, GridViewColumn> pairs = new Dictionary<object, GridViewColumn>();
                //记录初始头，用于配置表没有初始化，加入默认头
                List<ListColumnModel> allHeaders = new List<ListColumnModel>();
                // Every column is recorded before any is removed, so the original order is kept
                // for ShowColumn.
                foreach (GridViewColumn item in columns)
                {
                    CH2.Add(new HeaderTemp()
                    {
                        IsInHeaders = true,
                        Header = item.Header,
                    });
                    if (ListViewColumnEx.GetCanHideShow(item))
                    {
                        CH.Add(item.Header);
                        pairs[item.Header] = item;
                    }

                }
                var lvModel = IRenderAppEx.UIConfigs.ListViewModels.Find(m => m.Name == listView.Name);
                // With no saved entry, a new one is created that lists every string-headed column
                // as shown at its current width.
                if (lvModel == null)
                {
                    foreach (GridViewColumn column in columns)
                    {
                        if (column.Header is string)
                        {
                            allHeaders.Add(new ListColumnModel()
                            {
                                Show = true,
                                Header = (column.Header as string),
                                Width = column.Width
                            });
                        }
                    }
                    IRenderAppEx.UIConfigs.ListViewModels.Add(new ListViewModel()
                    {
                        Name = listView.Name,
                        Columns = allHeaders,
                    });
                }
                else
                {
                    // Walks backwards because RemoveAt would shift the indexes of the columns
                    // still to be visited in a forward loop.
                    for (int i = columns.Count - 1; i >= 0; i--)
                    {
                        var item = columns[i];
                        if (item.Header is string && ListViewColumnEx.GetCanHideShow(item))
                        {
                            bool isFind = false;
                            var head = (item.Header as string);
                            foreach (var columnModel in lvModel.Columns)
                            {

                                if (head == columnModel.Header)
                                {
                                    // The saved width is applied even to a column about to be
                                    // hidden, so it comes back at that width.
                                    item.Width = columnModel.Width;
                                    if (columnModel.Show == false)
                                    {
                                        foreach (var h in CH2)
                                        {
                                            if (h.Header == item.Header)
                                            {
                                                h.IsInHeaders = false;
                                                break;
                                            }
                                        }
                                        columns.RemoveAt(i);

                                    }
                                    isFind = true;
                                    break;
                                }
                            }
                            // A hideable column that the saved entry does not know yet is appended
                            // as shown, with its ActualWidth.
                            if (!isFind)
                            {
                                lvModel.Columns.Add(new ListColumnModel()
                                {
                                    Header = head,
                                    Width = item.ActualWidth,
                                    Show = true
                                });
                            }
                        }
                    }
                }
                // Drops the maps of other instances with the same Name, so SaveListViewColumns
                // does not write back a replaced view's state.
                foreach (var stale in ListViewAllHeaderMap.Keys.Where(k => k.Name == listView.Name).ToList())
                {
                    ListViewHeaderMap.Remove(stale);
                    ListViewAllHeaderMap.Remove(stale);
                    ListViewHeaderPaireMap.Remove(stale);
                }
                ListViewHeaderMap[listView] = CH;
                ListViewAllHeaderMap[listView] = CH2;
                ListViewHeaderPaireMap[listView] = pairs;
            }
        }

        /// <summary>
        /// Builds one checkable item, in original order, for each hideable string-headed column,
        /// checked when the column is currently in the GridView. It returns null for views that are
        /// not GridViews.
        /// </summary>
        public static ContextMenu BuildListViewColumnHandleContextMenu(ListView listView)
        {
            if (listView.View is GridView)
            {
                var columns = (listView.View as GridView).Columns;
                var CH = ListViewHeaderMap[listView];
                Dictionary<Object, GridViewColumn> pairs = ListViewHeaderPaireMap[listView];


                ContextMenu mnu = new ContextMenu();
                foreach (object head in CH)
                {
                    if (head is string)
                    {
                        if (ListViewColumnEx.GetCanHideShow(pairs[head]))
                        {
                            var mi = new MenuItem()
                            {
                                Header = head,
                                Tag = new ListViewHeaderTag()
                                {
                                    Column = pairs[head],
                                    ListView = listView,
                                },
                                IsCheckable = true,
                                IsChecked = columns.Contains(pairs[head]),
                            };

                            mi.Click += Mi_Click;
                            mnu.Items.Add(mi);
                        }
                    }
                }
                return mnu;
            }
            return null;

        }

        public static bool HasColumn(this ListView listView, GridViewColumn column)
        {
            var columns = (listView.View as GridView).Columns;
            return columns.Contains(column);
        }
        /// <summary>
        /// Does nothing if the column is already hidden. Headers are compared with == on object,
        /// which is reference equality; that works because HeaderTemp holds the very header object
        /// of the column.
        /// </summary>
        public static void HideColumn(this ListView listView, GridViewColumn column)
        {
            var columns = (listView.View as GridView).Columns;
            if (!columns.Contains(column))
            {
                return;
            }
            var allC = ListViewAllHeaderMap[listView];
            foreach (var item in allC)
            {
                if (item.Header == column.Header)
                {
                    item.IsInHeaders = false;
                    break;
                }
            }

            columns.Remove(column);

        }
        /// <summary>
        /// The insert index counts the shown headers that come before this one in the original
        /// order. Example: with columns A, B, C, D and both B and C hidden, showing C counts only
        /// A, inserts at 1 and gives A, C, D.
        /// </summary>
        public static void ShowColumn(this ListView listView, GridViewColumn column)
        {
            var columns = (listView.View as GridView);

            if (columns.Columns.Contains(column))
            {
                return;
            }

            var allC = ListViewAllHeaderMap[listView];
            int index = 0;
            foreach (var item in allC)
            {
                if (item.Header == column.Header)
                {
                    item.IsInHeaders = true;
                    break;
                }
                if (item.IsInHeaders)
                {
                    index++;
                }
            }

            // Clamps the index in case columns were removed from the GridView without going
            // through HideColumn, which would leave the count above the real column count.
            if (index > columns.Columns.Count)
            {
                index = columns.Columns.Count;
            }

            columns.Columns.Insert(index, column);
        }
        private static void Mi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mi = sender as MenuItem;
                var h = (sender as MenuItem).Tag as ListViewHeaderTag;
                var listView = h.ListView;
                var column = h.Column;


                // A checkable MenuItem has already toggled IsChecked when Click fires, so
                // unchecked means the user asked to hide the column.
                if (!mi.IsChecked)
                {
                    listView.HideColumn(column);
                }
                else
                {
                    listView.ShowColumn(column);
                }
            }
            catch (Exception ex)
            {
                MsgBoxEx.ShowMsg(null, ex.ToString());
            }
        }

        /// <summary>
        /// Holds one DataTableView per Name, kept that way by DataTableLoadColumnStatus.
        /// </summary>
        private static HashSet<DataTableView> dataTableViews = new HashSet<DataTableView>();

        /// <summary>
        /// Updates the models in UIConfigs for every registered ListView and DataTableView.
        /// </summary>
        public static void SaveListViewColumns()
        {
            foreach (var view in ListViewAllHeaderMap.Keys)
            {
                SaveCurrent(view);
            }
            foreach (var view in dataTableViews)
            {
                SaveCurrent(view);
            }
        }

        /// <summary>
        /// Needs no registration: each item is tagged with its column and checked from that
        /// column's IsVisibility.
        /// </summary>
        public static ContextMenu BuildDataTableColumnHandleContextMenu(DataTableView dtView)
        {
            var columns = dtView.Columns;

            ContextMenu mnu = new ContextMenu();
            foreach (var head in columns)
            {
                if (head.Header is string)
                {
                    if (ListViewColumnEx.GetCanHideShow(head))
                    {
                        var mi = new MenuItem()
                        {
                            Header = head.Header,
                            Tag = head,
                            IsCheckable = true,
                            IsChecked = head.IsVisibility,
                        };

                        mi.Click += DataTableMi_Click;
                        mnu.Items.Add(mi);
                    }
                }
            }
            return mnu;
        }

        private static void DataTableMi_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            var column = mi.Tag as DataTableColumn;
            // Visibility follows the already-toggled check state directly.
            column.IsVisibility = mi.IsChecked;
        }
    }
}
