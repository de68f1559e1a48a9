using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// A task package upload as kept in LocalAppData\UploadTask\&lt;user&gt;, so that it goes on
    /// after a restart of the client.
    /// </summary>
    public class UploadConfig
    {
        public string Path { get; set; }

        /// <summary>
        /// The text query parameters of the upload, "position" among them.
        /// </summary>
        public Dictionary<string, string> Paramters { get; set; }

        public int? DataCenter { get; set; }

        public List<string> TaskId { get; set; }

        public long FileSize { get; set; }

        public DateTime? CreateTime { get; set; }
    }
}
