/*
 * Reads a list file line by line, turning each non-blank entry into a path under the list's own
 * folder and passing it to the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GARLEZO.Basic.Services.ExtFileHandlers
{
    class IflExtFileHandler : IExtFileHandler
    {
        public void Handle(string file, AppendFile addFileAction)
        {
            string parentDir = Path.GetDirectoryName(file);

            //在Windows下使用正确的编码读取
            using (StreamReader reader = new StreamReader(file, Encoding.Default))
            {
                while (!reader.EndOfStream)
                {
                    var part = reader.ReadLine();

                    if (part == null)
                        break;

                    if (string.IsNullOrWhiteSpace(part))
                        continue;

                    // Either separator is normalized and empty segments are dropped, so
                    // "/sub//a.mc" becomes parentDir\sub\a.mc instead of a rooted path that would
                    // make Path.Combine discard parentDir.
                    if (part.Contains("/") || part.Contains("\\"))
                    {
                        part = part.Replace("/", "\\");

                        List<string> parts = part.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                        parts.Insert(0, parentDir);

                        part = Path.Combine(parts.ToArray());
                    }
                    else
                    {
                        part = Path.Combine(parentDir, part);
                    }

                    // The callback's result is ignored, so older duplicates it rejects are just
                    // skipped.
                    addFileAction(part);
                }
            }


        }
    }
}
