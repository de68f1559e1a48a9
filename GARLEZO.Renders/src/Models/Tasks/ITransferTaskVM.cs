namespace GARLEZO.Renders.Models.Tasks
{
    /// <summary>
    /// Progress and state of a transfer task as shown in the view; Status is a plain int.
    /// </summary>
    public interface ITransferTaskVM
    {
        long Id { get; set; }

        bool IsTransferingItem { get; set; }

        bool UserStopped { get; set; }

        WebItems.Tasks.TransferType TransferType { get; set; }

        string Speed { get; set; }

        double Process { get; set; }

        bool IsDownloading { get; set; }

        bool IsUploadStatus { get; set; }

        int Status { get; set; }

        int DownloadFileCount { get; }
    }
}
