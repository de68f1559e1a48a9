using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Renders.WebItems.Tasks;
using System.Collections.Generic;

namespace GARLEZO.Picture.Lib.Services.WebItems
{
    /// <summary>
    /// Render progress of one frame of a task rendered in blocks: the blocks done so far.
    /// </summary>
    public class GetRenderFrameItem : ApiBasicItemResultData<RenderProcessModel>, ICanServerItem
    {
        public long RenderTaskId
        {
            get => long.TryParse(GetParamter("taskid"), out var id) ? id : 0;
            set => SetParamter("taskid", value.ToString());
        }

        public int FrameIndex
        {
            get => int.TryParse(GetParamter("frameindex"), out var index) ? index : 0;
            set => SetParamter("frameindex", value.ToString());
        }

        public int Server { get; set; }

        public GetRenderFrameItem()
        {
            Url = "api/v1/quavera/task/render/process";
        }
    }

    public class RenderProcessModel
    {
        /// <summary>
        /// Number of blocks the frame is rendered in.
        /// </summary>
        public int BlockCount { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public List<RenderFrameDataModel> Blocks { get; set; }
    }

    /// <summary>
    /// One rendered block: its index in the frame and its image (base64).
    /// </summary>
    public class RenderFrameDataModel
    {
        public int Index { get; set; }

        public string Image { get; set; }
    }
}
