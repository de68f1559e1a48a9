namespace GARLEZO.Renders.WebItems.Tasks
{
    using System;

    /// <summary>
    /// 传输类型
    /// </summary>
    [Flags]
    public enum TransferType
    {
        /// <summary>
        /// Flags with distinct bits, so values can be combined, for example Upload | UploadQuic =
        /// 17.
        /// </summary>
        Upload = 1,
        Download = 2,
        DownloadZip = 4,
        UploadError = 8,
        UploadQuic = 16,
        /// <summary>
        /// One upload that carries the package of several tasks.
        /// </summary>
        UPLOAD_MULTI_TASK = 32,
        UPLOAD_TO_CACHE = 64,
        DOWNLOAD_TO_CACHE = 128,
        /// <summary>
        /// Upload of a scene for conversion to another 3ds Max version.
        /// </summary>
        ConvertFile = 256,
        /// <summary>
        /// The transfer was cancelled.
        /// </summary>
        Cancel = 512,
        // Names the screens use for the kinds above.
        UPLOAD = Upload,
        UploadFile = Upload,
        UploadZip = Upload,
        上传 = Upload,
        DOWNLOAD = Download,
        DownloadFile = Download,
        下载 = Download,
        下载文件包 = DownloadZip,
        Download_SourceChaiper = DownloadZip,
        UploadFailure = UploadError
    }
}
