/*
 * A value type holding three TimeSpan values, which Json.NET reads and writes under the one-letter
 * keys b, e and t.
 */
using System;
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public struct TimeSlow
    {
        [JsonProperty("b")]
        public TimeSpan Begin { get; set; }

        [JsonProperty("e")]
        public TimeSpan End { get; set; }

        [JsonProperty("t")]
        public TimeSpan SlowTimeSpan { get; set; }
    }
}
