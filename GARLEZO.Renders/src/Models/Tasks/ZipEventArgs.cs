/*
 * Two zip-progress payloads that mark completion differently. One derives a percentage from bytes
 * zipped over total size and marks completion by zeroing the size. The other carries a percentage
 * directly and marks completion with -1.
 */
using System.Collections.Generic;
using System.Windows;

namespace GARLEZO.Renders.Models.Tasks
{
    public class ZipEventArgs : ZipEventArgsBasic
    {
        public long FileSize { set; get; }
        public long Ziped { get; set; }

        /// <summary>
        /// For example, 512 of 2048 bytes gives 25.
        /// </summary>
        public override double ProcessValue => (Ziped * 100d / FileSize);
          
        public override bool Completed => FileSize == 0;

        /// <summary>
        /// 当前压缩包关联的任务ID，用于发送解压
        /// </summary>
        public List<long> TaskIdList { set; get; }

        public override void SetCompleted()
        {
            FileSize = 0;
        }
    }

    public class ZipEventArgs2 : ZipEventArgsBasic
    {
        public int Process { set; get; }
        public override double ProcessValue => Process;

        public override bool Completed => Process == -1;

        public override void SetCompleted()
        {
            Process = -1;
        }
    }
}
