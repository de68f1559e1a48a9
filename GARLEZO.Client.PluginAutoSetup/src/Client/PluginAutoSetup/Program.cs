/*
 * Picks the plugin type from the entry assembly's file name, sets PluginMgr.Type to it, and prints
 * it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace GARLEZO.Client.PluginAutoSetup
{
    class Program
    {
        static void Main(string[] args)
        {
            var assemblyName = Path.GetFileName(Assembly.GetEntryAssembly().Location);

            // Lowercasing makes the match case-insensitive, so "Tool.Video.exe" selects Video.
            if (assemblyName.ToLower().Contains(".video."))
            {
                PluginMgr.Type = "Video";
            }
            else
            {
                PluginMgr.Type = "Pictures";
            }
            Console.WriteLine($"{PluginMgr.Type}f:  {assemblyName}");
        }
    }
}
