using GARLEZO.Basic.Models.Interfaces;
using GARLEZO.Basic.Services.Extends;
using System.Collections.Generic;
using System.Text;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// A render task as the task list and task get replies carry it. Times are the service's
    /// seconds, money fields are in cents. The JSON names are the lower case property names.
    /// </summary>
    public class RenderTaskModel : IShowIdModel
    {
        public long ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 0 waiting for its files or queued, 1 rendering, 2 completed, 3 suspended, 4 stopped.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 任务模式
        /// </summary>
        public int Mode { get; set; }

        public long owner { get; set; }

        public string OwnerName { get; set; }

        public string SoftName { get; set; }

        /// <summary>
        /// How many times the task was suspended.
        /// </summary>
        public int suspendtimes { get; set; }

        public long companyid { get; set; }

        /// <summary>
        /// Counts the owner's tasks of the creation day, from 1.
        /// </summary>
        public int CreateDayIndex { get; set; }

        public long CreateTime { get; set; }

        public long StartTime { get; set; }

        /// <summary>
        /// 0 while the task is not completed.
        /// </summary>
        public long CompletedTime { get; set; }

        /// <summary>
        /// 0 for a task of the time before data centers were numbered.
        /// </summary>
        public int DataCenter { get; set; }

        /// <summary>
        /// The data center to call: a task of data center 0 is served by data center 1.
        /// </summary>
        public int dcValue => DataCenter == 0 ? 1 : DataCenter;

        public int Server { get; set; }

        public string jobid { get; set; }

        public int Priority { get; set; }

        public string Camera { get; set; }

        public string Layer { get; set; }

        public string Take { get; set; }

        public string Note { get; set; }

        public string FrameList { get; set; }

        public int FrameCount { get; set; }

        public int SoftVersion { get; set; }

        public string rendername { get; set; }

        public Dictionary<string, string> Properties { get; set; }

        public Dictionary<string, string> Plugins { get; set; }

        public List<string> Flags { get; set; }

        public List<string> Labels { get; set; }

        public bool IsNightMode { get; set; }

        public bool Is360Camera { get; set; }

        public bool IsGpuMode { get; set; }

        public int MachineLimit { get; set; }

        public int tasktimeoutminutes { get; set; }

        public int ThreadCount { get; set; }

        public int RenderingChunks { get; set; }

        public long RenderTimeThreadTotal { get; set; }

        public long rendertimemachinetotal { get; set; }

        public long Gross { get; set; }

        public long NetGross { get; set; }

        /// <summary>
        /// -1 when the task has no original price.
        /// </summary>
        public long OriginalGross { get; set; }

        public long DbrGross { get; set; }

        public double RealCouponGross { get; set; }

        public long minigross { get; set; }

        public bool Refunded { get; set; }

        public int freemode { get; set; }

        public int? viplevel { get; set; }

        public double task96timecost { get; set; }

        /// <summary>
        /// 停止模式( 0 不停 1 所有帧完成停止 2 当前帧完成停止  3 仅保留最后一张图停止 )
        /// </summary>
        public int UserForceStop { get; set; }

        public bool UserStopped { get; set; }

        public bool StoppedSaveImage { get; set; }

        public int suspendtype { get; set; }

        public string suspendreason { get; set; }

        public int changepoolsource { get; set; }

        /// <summary>
        /// 0 not downloaded, 1 downloaded, 2 not to be downloaded.
        /// </summary>
        public int Downloaded { get; set; }

        /// <summary>
        /// null: the owner's setting applies.
        /// </summary>
        public bool? autodownload { get; set; }

        public int sendtype { get; set; }

        public bool HistoryTask { get; set; }

        public string RenderOutputDir { get; set; }

        public string renderoutputfilename { get; set; }

        public List<RenderOutputFileModel> RenderOutputFiles { get; set; }

        public RenderOutputFileModel renderoutputzipfile { get; set; }

        public string RenderZipFile { get; set; }

        public long renderzipfilesize { get; set; }

        public int? LightJobStatus { get; set; }

        public int? LightRate { get; set; }

        public long? LightJobGross { get; set; }

        public long? LightJobTimeTotal { get; set; }

        public long? LightJobTimeThreadTotal { get; set; }

        public string samplejobid { get; set; }

        public bool IsMiniCaleResult { get; set; }

        public int samplejobrenderingchunks { get; set; }

        public long samplejobtimethreadtotal { get; set; }

        public long samplejobcompletedtime { get; set; }

        /// <summary>
        /// 静态ID: "K", the creation date as yyMMdd, the owner's id in letters and digits and the
        /// day index in three digits, e.g. "K240610RS007".
        /// </summary>
        public string ShowId => "K" + CreateTime.GetDateTime().ToString("yyMMdd") + ExchargeUserId(owner) + CreateDayIndex.ToString("D3");

        private const string IdDigits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// A user id written with the 36 digits 0-9A-Z, e.g. 1000 gives "RS".
        /// </summary>
        public static string ExchargeUserId(long userId)
        {
            if (userId <= 0)
            {
                return "0";
            }
            var sb = new StringBuilder();
            while (userId > 0)
            {
                sb.Insert(0, IdDigits[(int)(userId % 36)]);
                userId /= 36;
            }
            return sb.ToString();
        }
    }
}
