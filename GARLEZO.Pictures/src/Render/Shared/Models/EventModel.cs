/*
 * Pairs an event name with a cache tree carried as JSON text.
 */
using Newtonsoft.Json;

namespace GARLEZO.Render.Shared.Models
{
    class EventModel
    {
        public string EventName { get; set; }
        public string CacheTreeJson { get; set; }
    }
}
