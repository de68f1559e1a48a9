/*
 * Plain JSON data shapes that split a transfer set three ways. One list holds files the server
 * already has, one holds local files still to upload with their MD5 and size, and one holds
 * entries with no file on disk. Only Newtonsoft attributes affect how they serialize, and the
 * types have no behaviour.
 */
using GARLEZO.Renders.Models.Commons;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GARLEZO.Renders.Models.DissReTransfers
{
    public class DissReTransferConfigModel
    {
        /// <summary>
        /// 已经存在服务器的文件
        /// </summary>
        public List<DisFileModel> HasFiles { get; set; }
        /// <summary>
        /// 本地存在需要上传的文件
        /// </summary>
        public List<FileModel> Files { get; set; }
        /// <summary>
        /// 记录无磁盘文件信息
        /// </summary>
        public List<NoFileModel> Others { get; set; }
    }

    public class NoFileModel
    {
        public string Name { get; set; }

        /// <summary>
        /// RawPath is excluded from JSON, and so is FileSize below, so a serialized NoFileModel
        /// carries only Name.
        /// </summary>
        [JsonIgnore]
        public string RawPath { get; set; }

        [JsonIgnore]
        public long FileSize { get; set; }
    }

    public class DisFileModel : IdModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string StoredPath { get; set; }
        public long Size { get; set; }
    }

    public class FileModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string MD5 { get; set; }
        public long Size { get; set; }
    }
}
