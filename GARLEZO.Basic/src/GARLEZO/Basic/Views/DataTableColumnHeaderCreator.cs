/*
 * Builds a DataTableHeader for a given DataTableColumn; callers supply the implementation.
 */
using GARLEZO.Basic.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Basic.Views
{
    public delegate DataTableHeader DataTableColumnHeaderCreator(DataTableColumn column);
}
