/*
 * Plain data carrier with a timestamp, two integer settings, a message string and a started flag,
 * and no behaviour.
 */
using System;

namespace GARLEZO.Renders.Models.ServerUpgrade
{
    public class SUModel
    {
        /// <summary>
        /// UTC时间戳
        /// </summary>
        public long RepairTime { set; get; }
        public int TimeSpan { set; get; }
        public string TipMsg { set; get; }
        public int AdvanceTip { set; get; }
        public bool IsStarted { set; get; }
    }
}
