/*
 * Keeps a static map from lowercase extension to handler, and gathers files into two maps keyed by
 * bare file name: pairs holds the newest write time and filelist the matching full path. Each file
 * is recorded first, then a handler for its extension may add related files through the same rule.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GARLEZO.Basic.Services.ExtFileHandlers
{
    delegate bool AppendFile(string filename);

    class MakeUpFiles
    {

        static Dictionary<string, IExtFileHandler> ExtFileHandlerMap = new Dictionary<string, IExtFileHandler>();

        /// <summary>
        /// The first registration per extension wins; ext needs its leading dot to match
        /// Path.GetExtension.
        /// </summary>
        public static void AddHandler<TExtFileHandler>(string ext) where TExtFileHandler : IExtFileHandler, new()
        {
            ext = ext.ToLower();

            if (ExtFileHandlerMap.ContainsKey(ext.ToLower()))
                return;

            ExtFileHandlerMap[ext] = new TExtFileHandler();
        }


        public static void AddAndHandleFile(string file, Dictionary<string, DateTime> pairs, Dictionary<string, string> filelist)
        {

            // Stored 10:00 and file 10:05: the entry is replaced and the call returns true; an
            // equal or older time returns false and keeps the old path.
            AppendFile PerformHandlerFile = (currentFile) =>
            {
                var fbasename = Path.GetFileName(currentFile);
                var fupdatetime = File.GetLastWriteTime(currentFile);
                if (pairs.ContainsKey(fbasename))
                {
                    if (pairs[fbasename] < fupdatetime)
                    {
                        pairs[fbasename] = fupdatetime;
                        filelist[fbasename] = currentFile;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    pairs[fbasename] = fupdatetime;
                    filelist[fbasename] = currentFile;
                }

                return true;
            };

            PerformHandlerFile(file);

            string ext = Path.GetExtension(file).ToLower();
            if (!ExtFileHandlerMap.ContainsKey(ext))
                return;

            ExtFileHandlerMap[ext].Handle(file, PerformHandlerFile);

        }

    }
}
