using GARLEZO.Renders.Models.Tasks;
using GARLEZO.Renders.WebItems.Tasks;
using System.Collections.Generic;

namespace GARLEZO.Picture.Lib.Models
{
    /// <summary>
    /// A task row of the picture client as its downloads and previews see it: the owner, where
    /// the results are and where they go.
    /// </summary>
    public interface ITaskVM : IRenderTaskVM
    {
        new string TaskName { get; }

        new string OutputFilename { get; }

        new Dictionary<string, string> Properties { get; set; }

        long Owner { get; }

        long CompanyId { get; }

        int DataCenter { get; }

        int Server { get; }

        int Mode { get; set; }

        bool Is360Camera { get; set; }

        /// <summary>
        /// A sample (mini) render of the task.
        /// </summary>
        bool IsMini { get; }

        string DownloadDir { get; }

        List<RenderOutputFileModel> FileList { get; }

        RenderOutputFileModel OutputZipFile { get; }
    }
}
