using GARLEZO.Basic.Services.WebApis;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Creates a new task from the files of an earlier one (Id), with other cameras and settings.
    /// </summary>
    public class CloneTaskItem : ApiBasicItemJson<CloneTaskModel>
    {
        public CloneTaskItem()
        {
            Url = "api/v1/quavera/task/clone";
        }
    }

    public class CloneTaskModel
    {
        /// <summary>
        /// The task whose files are rendered again.
        /// </summary>
        public long Id { get; set; }

        public List<CloneCameraModel> Cameras { get; set; }

        /// <summary>
        /// Task properties that replace the earlier task's (renderer settings, PSD output,
        /// ShouldCreateSample "1" for a sample render first).
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }
    }

    public class CloneCameraModel
    {
        public string Name { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Resolution as "width*height", for example "1920*1080".
        /// </summary>
        public string Size { get; set; }
    }
}
