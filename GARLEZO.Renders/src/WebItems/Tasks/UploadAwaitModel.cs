/*
 * One upload waiting window: optional weekdays, begin and end times as HHMM integers, and the
 * block and write intervals that apply inside it.
 */
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class UploadAwaitModel
    {
        public List<DayOfWeek> Weeks { get; set; }
        public int TBegin { get; set; }
        public int TEnd { get; set; }
        public int BlockInterval { get; set; }
        public int WriteInterval { get; set; }
    }
}
