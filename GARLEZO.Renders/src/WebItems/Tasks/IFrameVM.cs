using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// A frame row as its download sees it: the frame, its task and its output files.
    /// </summary>
    public interface IFrameVM
    {
        long Id { get; }

        long TaskId { get; }

        int FrameIndex { get; }

        int DataCenter { get; }

        int Server { get; }

        List<FrameFileModel> FileList { get; }
    }
}
