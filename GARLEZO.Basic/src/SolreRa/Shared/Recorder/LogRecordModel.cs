/*
 * Extends LogModel with the list of body parts and read-only flags that tell whether the optional
 * location and tag fields are filled.
 */
using SolreRa.Shared.Models;
using System.Collections.Generic;

namespace SolreRa.Shared.Recorder
{
    public class LogRecordModel : LogModel
    {
        public List<LogBodyModel> BodyList { get; set; }

        /// <summary>
        /// 是否有文件路径，
        /// </summary>
        public bool HasFullpath
        {
            get
            {
                // Null and empty both count as absent; the same rule applies to Tag and
                // MemberName.
                return !string.IsNullOrEmpty(FullPath);
            }
        }

        /// <summary>
        /// 是否有Tag，
        /// </summary>
        public bool HasTag
        {
            get
            {
                return !string.IsNullOrEmpty(Tag);
            }
        }

        /// <summary>
        /// 是否有MemberName，
        /// </summary>
        public bool HasMemberName
        {
            get
            {
                return !string.IsNullOrEmpty(MemberName);
            }
        }

        /// <summary>
        /// 是否有行号，
        /// </summary>
        public bool HasLineNumber
        {
            get
            {
                // Only positive numbers count, so 0, or the -1 default of a caller-line parameter,
                // reads as no line number.
                return LineNumber > 0;
            }
        }
    }
}
