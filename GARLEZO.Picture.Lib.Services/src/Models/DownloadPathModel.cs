using System.Collections.Generic;

namespace GARLEZO.Picture.Lib.Models
{
    /// <summary>
    /// Content of downloadpath.db: the download folders by id (r1: folder → id) and the folder id
    /// each task was downloaded into (r2: task id → folder id).
    /// </summary>
    public class DownloadPathModel
    {
        public Dictionary<string, long> r1 { get; set; }

        public Dictionary<long, long> r2 { get; set; }
    }
}
