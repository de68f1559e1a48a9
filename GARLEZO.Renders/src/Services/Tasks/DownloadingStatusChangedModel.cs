/*
 * Data-only model adding an integer Status to the IdModel base.
 */
using GARLEZO.Renders.Models.Commons;

namespace GARLEZO.Renders.Services.Tasks
{
    public class DownloadingStatusChangedModel : IdModel
    {
        /// <summary>
        /// Raw integer; this class enforces no range or set of values.
        /// </summary>
        public int Status { get; set; }
    }
}
