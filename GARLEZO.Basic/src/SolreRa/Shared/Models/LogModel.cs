/*
 * A plain settable record describing one log entry: its time, category, calling member, file path,
 * line number and tag.
 */
using System;
using System.IO.Compression;

namespace SolreRa.Shared.Models
{
    public class LogModel
    {
        public DateTime Time { get; set; }

        public string Category { get; set; }

        public string MemberName { get; set; }

        public string FullPath { get; set; }

        public int LineNumber { get; set; }

        public string Tag { get; set; }
    }
}
