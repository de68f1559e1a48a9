/*
 * Describes a call to the video snapshot endpoint. The constructor fixes the relative URL, and the
 * base class is paired with two JSON model types. PreviewModel's lowercase property names are used
 * exactly as written.
 */
using GARLEZO.Basic.Services.WebApis;

namespace GARLEZO.Video.Lib.Services.WebItems
{
    public class GetPreviewImageItem : ApiBasicItemJson<PreviewDataModel, PreviewModel>
    {
        public long FrameId { get; set; }
        public GetPreviewImageItem()
        {
            Url = "/api/v1/quavera/task/video/snapshot";
        }
    }

    public class PreviewModel
    {
        public string jobid { get; set; }
        public long frametaskid { get; set; }
    }

    public class PreviewDataModel
    {
        public string Progress { get; set; }
        public string Snapshort { get; set; }
    }
}
