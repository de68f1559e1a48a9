/*
 * Callback signature taking a WPF ListView and a ListViewItem, returning nothing.
 */
using System.Windows.Controls;

namespace GARLEZO.Basic.Services.ListViewHandlers
{
    public delegate void ListViewEventHandler(ListView lv, ListViewItem lvi);
}
