/*
 * Picks a plugin type from the running executable's file name, stores it in the static
 * PluginMgr.Type, prints it, then calls CleanupAllPlugins with that type already set.
 */
using System;
using System.IO;
using System.Reflection;

namespace GARLEZO.Client.PluginAutoSetup
{
    internal class Program
    {
        static void Main(string[] args)
        {
            string exefile = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            // Lowercasing first lets a name like "Setup.VIDEO.exe" match; any name without
            // ".video." becomes Pictures.
            if(exefile.ToLower().Contains(".video."))
            {
                PluginMgr.Type = "Video";
            }
            else
            {
                PluginMgr.Type = "Pictures";
            }
            Console.WriteLine(PluginMgr.Type + "f:  " + exefile);
            PluginMgr.CleanupAllPlugins();
        }
    }
}
