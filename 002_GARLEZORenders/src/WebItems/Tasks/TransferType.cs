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
        UploadQuic = 16
    }
}
