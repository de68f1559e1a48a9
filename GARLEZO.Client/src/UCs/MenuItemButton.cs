/*
 * Button for link menu entries; Url is what a click opens.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    class MenuItemButton : Button
    {
        public string Url { get; set; }

    }
}
