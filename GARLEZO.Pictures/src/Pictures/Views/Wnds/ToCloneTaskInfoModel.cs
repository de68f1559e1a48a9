/*
 * Carries an existing task's settings, which CloneTaskWnd copies into its controls on load. The Id
 * from IdModel is sent back in both the existence check and the clone request.
 */
using GARLEZO.Renders.Models.Commons;
using GARLEZO.Renders.Models.Tasks;
using System;
using System.Collections.Generic;

namespace GARLEZO.Pictures.Views.Wnds
{
    public class ToCloneTaskInfoModel : IdModel
    {
        public string TaskName { get; set; }
        public string SoftVersion { get; set; }
        public string RenderName { get; set; }
        public string RenderVersion { get; set; }
        public int RenderHeight { get; set; }
        public int RenderWidth { get; set; }
        public string ModeName { get; set; }
        public int DataCenter { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Must be non-null; each camera is loaded into the camera list keyed by Name.
        /// </summary>
        public List<CloneTaskCameraModel> CameraList { get; set; }

        /// <summary>
        /// These text values are shown verbatim in text boxes and sent back as strings.
        /// </summary>
        public string Radiu { get; set; }
        public bool ColorChannel { get; set; }
        public bool AoChannel { get; set; }
        public bool MtlChannel { get; set; }
        public string TimeLimit { get; set; }
        public string PassLimit { get; set; }
        public string NoiseLimit { get; set; }
        public bool DeleteOtherChannel { get; set; }
        public bool CompsitePsd { get; set; }
        /// <summary>
        /// A value of 8 selects the first bit option; any other value selects the second.
        /// </summary>
        public int PsdBit { get; set; }
        public bool NoFrames { get; set; }
    }
}
