namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Explicit values 1 to 3; no member is 0.
    /// </summary>
    public enum TransferOrderCategory
    {
        UploadFirst = 1,
        DownloadZipFirst = 2,
        List = 3
    }
}
