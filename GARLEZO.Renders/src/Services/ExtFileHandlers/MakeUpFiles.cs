/*
 * Gathers a file and the files it refers to into a shared list of files keyed by target name.
 * Handlers for particular extensions are registered once, by lower-case extension, in a static
 * map. AddAndHandleFile builds one append action that records files in pairs and filelist. It
 * passes the given file through that action, and then passes the action to the handler for the
 * file's extension, if there is one, so that the files it references are added too.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GARLEZO.Renders.Services.ExtFileHandlers
{
    class MakeUpFiles
    {
        private static Dictionary<string, IExtFileHandler> ExtFileHandlerMap = new Dictionary<string, IExtFileHandler>();
        /// <summary>
        /// Image lists and cache descriptions bring in the files they name.
        /// </summary>
        static MakeUpFiles()
        {
            AddHandler<IflExtFileHandler>(".ifl");
            AddHandler<XmlExtFileHandler>(".xml");
        }
        /// <summary>
        /// Keys are lower-cased, and the first handler registered for an extension wins; later
        /// registrations for it are ignored.
        /// </summary>
        public static void AddHandler<TExtFileHandler>(string ext) where TExtFileHandler : IExtFileHandler, new()
        {
            ext = ext.ToLower();
            if (ExtFileHandlerMap.ContainsKey(ext.ToLower()))
            {
                return;
            }
            ExtFileHandlerMap[ext] = new TExtFileHandler();
        }

        public static void AddAndHandleFile(string file, Dictionary<string, DateTime> pairs, Dictionary<string, string> filelist, string toname, Dictionary<string, string> changeNameMap)
        {
            // Records a rename for the starting file only; files found through a handler keep
            // their own file names.
            if (toname != null)
            {
                changeNameMap[file] = toname;
            }
            // Returns false for missing files and for files that lose to an existing entry of the
            // same name. Among files with the same name, the newest last-write time wins: with
            // a.png recorded at 10:00, another a.png at 11:00 replaces it, while one at 09:00 or
            // exactly 10:00 is ignored.
            AppendFile addFileAction = (currentFile, tofilename) =>
              {
                  if (!File.Exists(currentFile))
                  {
                      return false;
                  }

                  string name = null;
                  if (tofilename == null)
                  {
                      name = Path.GetFileName(currentFile);
                  }
                  else
                  {
                      name = tofilename;
                  }

                  DateTime lastWriteTime;
                  try
                  {
                      lastWriteTime = File.GetLastWriteTime(currentFile);
                  }
                  catch (Exception)
                  {
                      // A file whose time cannot be read gets DateTime.MaxValue, so it beats any
                      // earlier entry and nothing later can replace it.
                      lastWriteTime = DateTime.MaxValue;
                  }
                  if (pairs.ContainsKey(name))
                  {
                      if (pairs[name] < lastWriteTime)
                      {
                          pairs[name] = lastWriteTime;
                          filelist[name] = currentFile;
                      }
                      else
                      {
                          return false;
                      }
                  }
                  else
                  {
                      pairs[name] = lastWriteTime;
                      filelist[name] = currentFile;
                  }
                  return true;
              };
            addFileAction(file, toname);


            // GetExtension includes the dot, which matches the .ifl and .xml keys.
            string ext = Path.GetExtension(file).ToLower();
            if (!ExtFileHandlerMap.ContainsKey(ext))
            {
                return;
            }
            ExtFileHandlerMap[ext].Handle(file, addFileAction);
        }
    }
}
