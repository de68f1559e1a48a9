/*
 * Plain data holder for a feedback submission. img_ids starts as an empty list, so callers can add
 * image ids without creating it.
 */
using System;
using System.Collections.Generic;

namespace GARLEZO.Client.Views.UCs
{
    class FeedbackModel
    {
        public int Type { get; set; }

        public string Connect { get; set; }

        public int AppType { get; set; }

        public string Context { get; set; }

        public List<long> img_ids { get; set; } = new List<long> { };

        public int Grade { get; set; }
    }
}
