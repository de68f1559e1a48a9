/*
 * Holds two payloads: a task and AI task id with a status, and a night-mode window. CanUsed is
 * true only when Enabled is set and the time of day, shifted by GetServerTimeItem.TimeEqua
 * seconds, lies strictly between the parsed start and end.
 */
using GARLEZO.Renders.WebItems.Servers;
using System;

namespace GARLEZO.Renders.Services.WebSockets
{
    public class AiTaskStatusModel
    {
        public long TaskId { get; set; }
        public long AiTaskId { get; set; }
        public int Status { get; set; }
    }
    public class NightModeModel
    {
        public bool Enabled { get; set; }
        public int Discount { get; set; }
        public string SubmitStartTime { get; set; }
        public string SubmitEndTime { get; set; }

        /// <summary>
        /// Start and end are compared within one day, so a window whose start is after its end
        /// never yields true; with 14:00 to 22:00, 21:59 passes and 22:00 fails.
        /// </summary>
        public bool CanUsed
        {
            get
            {
                if (Enabled)
                {
                    var now = DateTime.Now.AddSeconds(GetServerTimeItem.TimeEqua);
                    if (now.TimeOfDay > SubmitStartTimeT)
                    {
                        now = DateTime.Now.AddSeconds(GetServerTimeItem.TimeEqua);
                        return now.TimeOfDay < SubmitEndTimeT;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Parsed on first read and then cached; later changes to the string properties are not
        /// seen.
        /// </summary>
        private TimeSpan? begin;
        private TimeSpan? end;
        public TimeSpan SubmitStartTimeT
        {
            get
            {
                if (begin == null)
                {
                    begin = From(SubmitStartTime, 14, 0);
                }
                return begin.Value;
            }
        }
        public TimeSpan SubmitEndTimeT
        {
            get
            {
                if (end == null)
                {
                    end = From(SubmitEndTime, 22, 0);
                }
                return end.Value;
            }
        }

        /// <summary>
        /// "9:30" gives 9:30 and "9" gives 9:00; more than two parts keeps the given defaults. A
        /// non-numeric part makes int.Parse throw.
        /// </summary>
        private TimeSpan From(string s, int h, int m)
        {
            var ss = s.Split(':');
            if (ss.Length == 2)
            {
                h = int.Parse(ss[0]);
                m = int.Parse(ss[1]);
            }
            else if (ss.Length == 1)
            {
                h = int.Parse(ss[0]);
            }
            return new TimeSpan(h, m, 0);
        }
    }
}
