using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Picture.Lib.Services.WebItems
{
    /// <summary>
    /// Panorama preview of a frame of a 360° camera task.
    /// </summary>
    public class GetPanoramaPreviewItem : ApiBasicItemJson<PanoramaPreviewResult, PanoramaPreviewModel>
    {
        public GetPanoramaPreviewItem()
        {
            Url = "api/v1/quavera/task/preview/panorama";
            SendData = new PanoramaPreviewModel();
        }
    }

    public class PanoramaPreviewModel
    {
        public long TaskId { get; set; }

        /// <summary>
        /// What is previewed, e.g. "Render".
        /// </summary>
        public string Type { get; set; }

        public int FrameIndex { get; set; }
    }

    public class PanoramaPreviewResult
    {
        /// <summary>
        /// Address of the panorama viewer page.
        /// </summary>
        public string Url { get; set; }
    }
}
