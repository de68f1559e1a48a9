using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace GARLEZO.Basic.Services.Zip
{
    /// <summary>
    /// Zip archives with .NET's own zip support, for when 7-Zip is not used.
    /// </summary>
    public static class ZipFile
    {
        /// <summary>
        /// Extracts a zip stream into the folder; entries that would land outside it are skipped.
        /// </summary>
        public static void UnzipFiles(Stream stream, string folder)
        {
            var root = Path.GetFullPath(folder);
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    var target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        /// <summary>
        /// Zips the files as SeventZipExeFile.ZipFiles does: each file under the name filenamefunc
        /// gives (for its changeNameMap name if it has one), a repeated name (in any case when
        /// tolower) only once, the folderFiles under their path without the drive colon.
        /// sizeFileFunc gets the bytes written so far and returns true to cancel.
        /// </summary>
        public static bool ZipFiles(string[] filelist, string fileName, Func<string, string> filenamefunc, Func<long, bool> sizeFileFunc, List<string> folderFiles, Dictionary<string, string> changeNameMap, bool tolower)
        {
            if (changeNameMap == null) changeNameMap = new Dictionary<string, string>();
            var names = new HashSet<string>(tolower ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            var entries = new List<KeyValuePair<string, string>>();
            foreach (var file in filelist)
            {
                var name = filenamefunc(changeNameMap.ContainsKey(file) ? changeNameMap[file] : file);
                if (names.Add(name))
                {
                    entries.Add(new KeyValuePair<string, string>(file, name));
                }
            }
            if (folderFiles != null)
            {
                foreach (var src in folderFiles)
                {
                    entries.Add(new KeyValuePair<string, string>(src, src.Substring(0, 1) + src.Substring(2)));
                }
            }
            long written = 0;
            var buffer = new byte[1024 * 1024];
            using (var output = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var archive = new ZipArchive(output, ZipArchiveMode.Create))
            {
                foreach (var item in entries)
                {
                    var entry = archive.CreateEntry(item.Value.Replace('\\', '/').TrimStart('/'));
                    using (var input = File.OpenRead(item.Key))
                    using (var target = entry.Open())
                    {
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            written += read;
                            if (sizeFileFunc?.Invoke(written) == true)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
