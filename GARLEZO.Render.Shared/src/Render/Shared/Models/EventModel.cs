/*
 * Internal record pairing an event name with a cache tree serialized as JSON text.
 */
using GARLEZO.Render.Shared.Descriptions;
using GARLEZO.Render.Shared.Services.Configs;

namespace GARLEZO.Render.Shared.Models
{
    class EventModel
    {
        public string EventName { get; set; }

        public string CacheTreeJson { get; set; }
    }
}
