/*
 * Reads an .ifl image list and passes each file it names to the supplied append action. Each
 * non-blank line is taken as a path relative to the folder that holds the list. Lines are checked
 * against the invalid file-name characters one segment at a time. The first invalid line is logged
 * and stops the whole list, and files that were passed on before it stay added.
 */
using SolreRa.Shared.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace GARLEZO.Renders.Services.ExtFileHandlers
{
    class IflExtFileHandler : IExtFileHandler
    {
        /// <summary>
        /// Computed once and shared by every call, because it is used for every line.
        /// </summary>
        static char[] ifnc = Path.GetInvalidFileNameChars();
        public void Handle(string file, AppendFile addFileAction)
        {
            var dir = Path.GetDirectoryName(file);


            // Encoding.Default reads the list in the system default encoding rather than assuming
            // UTF-8.
            using (var sv = new StreamReader(file, Encoding.Default))
            {
                string filename = null;
                while (!sv.EndOfStream)
                {
                    filename = sv.ReadLine();
                    if (filename == null)
                    {
                        break;
                    }

                    if (string.IsNullOrWhiteSpace(filename))
                    {
                        continue;
                    }
                    // Slashes of either kind are normalised to backslashes, then empty segments
                    // are dropped, so a name like \sub\a.png resolves to sub\a.png under the
                    // list's folder.
                    if (filename.Contains("/")||filename.Contains("\\"))
                    {
                        filename = filename.Replace("/", "\\");
                        var sp = filename.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        foreach (var item in sp)
                        {
                            // A rooted line such as C:\x.png splits into the segment C:, and the
                            // colon is an invalid file-name character, so it ends the list here
                            // instead of escaping the folder.
                            if (item.IndexOfAny(ifnc) != -1)
                            {
                                Logger.Error.LogModelList(new List<LogBodyModel> { new LogBodyModel("GetInvalidFileNameChars:"), new LogBodyModel(file+"  --  "+filename) });
                                // Returning, rather than skipping the line, means no later lines
                                // in the list are read.
                                return;
                            }
                        }
                        sp.Insert(0, dir);
                        filename = Path.Combine(sp.ToArray());
                    }
                    else
                    {
                        if (filename.IndexOfAny(ifnc) != -1)
                        {
                            Logger.Error.LogModelList(new List<LogBodyModel> { new LogBodyModel("GetInvalidFileNameChars:"), new LogBodyModel(file + "  --  " + filename) });
                            return;
                        }
                        filename = Path.Combine(dir, filename);
                    }
                    // The action's result is ignored here, so names of missing files are dropped
                    // quietly by MakeUpFiles' check.
                    addFileAction(filename, null);
                }
            }
        }
    }
}
