using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Tasks;
using System.Collections.Generic;

namespace GARLEZO.Picture.Lib.Services.WebItems
{
    /// <summary>
    /// Snapshot of the image a task is rendering; the reply holds "snapshot" (the image, base64)
    /// and "progress".
    /// </summary>
    public class GetPreviewSnapshotItem : ApiBasicItemJson<Dictionary<string, string>, PreviewSnapshotModel>, ICanServerItem
    {
        public int Server { get; set; }

        public GetPreviewSnapshotItem()
        {
            Url = "api/v1/quavera/task/preview/snapshot";
            SendData = new PreviewSnapshotModel();
        }
    }

    public class PreviewSnapshotModel
    {
        public long RenderTaskId { get; set; }

        /// <summary>
        /// Output image of the task to take the snapshot of.
        /// </summary>
        public string Image { get; set; }
    }
}
