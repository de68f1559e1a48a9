/*
 * Display row for the download result window, pairing one output file's index, source path and
 * name, downloaded name and size text with its RenderOutputFileModel and an Op value.
 */
using GARLEZO.Renders.WebItems.Tasks;

namespace GARLEZO.Pictures.Views.Wnds
{
    /// <summary>
    /// DownlaodResultWnd的显示类
    /// </summary>
    class DownloadFileMapModel
    {
        public int Index { get; set; }
        public string SrcPath { get; set; }
        public string SrcName { get; set; }
        public string DownName { get; set; }
        public string Size { get; set; }
        public RenderOutputFileModel RawItem { get; set; }
        public double Op { get; set; }
    }
}
