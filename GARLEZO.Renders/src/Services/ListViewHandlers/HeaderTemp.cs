/*
 * Records one list column header and whether it is currently shown.
 */
using System.Windows.Controls;
using System.Windows;

namespace GARLEZO.Renders.Services.ListViewHandlers
{
    class HeaderTemp
    {
        public bool IsInHeaders { get; set; }
        public object Header { get; set; }
    }
}
