/*
 * Menu item tag that ties a column toggle to its list view and column.
 */
using System.Windows.Controls;
using System.Windows;

namespace GARLEZO.Renders.Services.ListViewHandlers
{
    class ListViewHeaderTag
    {
        public GridViewColumn Column { get; set; }
        public ListView ListView { get; set; }
    }
}
