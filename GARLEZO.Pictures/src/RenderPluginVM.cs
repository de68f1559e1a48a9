/*
 * Plain data row for a render plugin: id, name, path, status text, plugin folder and version, plus
 * three Visibility values for the install, uninstall and upgrade controls.
 */
using System;
using System.Windows;

namespace GARLEZO
{
    class RenderPluginVM
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Status { get; set; }
        public Visibility InstallVisibility { get; set; }
        public Visibility UninstallVisibility { get; set; }
        public Visibility UpgradeVisibility { get; set; }
        public string PluginFolder { get; set; }
        public double Version { get; set; }
    }
}
