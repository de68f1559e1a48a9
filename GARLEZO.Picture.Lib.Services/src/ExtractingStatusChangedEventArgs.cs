/*
 * Event data pairing a numeric task id with an extracting flag.
 */
using System;

namespace GARLEZO.Picture.Lib.Services
{
    public class ExtractingStatusChangedEventArgs: EventArgs
    {
        public long TaskId { get; set; }
        public bool IsExtracting { get; set; }
    }
}
