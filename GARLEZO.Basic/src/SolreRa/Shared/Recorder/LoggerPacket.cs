using SolreRa.Shared.Models;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SolreRa.Shared.Recorder
{
    /// <summary>
    /// Packs the logs for support: a zip (".klogpkg") of the log files of the last days and the
    /// dictionary files needed to read them.
    /// </summary>
    public static class LoggerPacket
    {
        /// <summary>
        /// Packs the logs of logName in logPath written in the last offsetDays days (1: today) into
        /// outFile.
        /// </summary>
        public static void Packet(string logPath, string logName, int offsetDays, string outFile)
        {
            var since = DateTime.Now.Date.AddDays(1 - offsetDays);
            var files = Directory.GetFiles(logPath, logName + "*." + SolreRaConst.LogFileExt)
                .Where(m => File.GetLastWriteTime(m) >= since)
                .Concat(Directory.GetFiles(logPath, logName + "*." + SolreRaConst.LogDictionaryExt));
            if (File.Exists(outFile))
            {
                File.Delete(outFile);
            }
            using (var archive = System.IO.Compression.ZipFile.Open(outFile, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    using (var input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                    {
                        input.CopyTo(entry);
                    }
                }
            }
        }
    }
}
