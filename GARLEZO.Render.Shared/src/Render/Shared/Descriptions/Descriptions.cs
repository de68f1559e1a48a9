// CacheTree, EventModel and ICacheTreeEx import this namespace; nothing in it is used yet.
namespace GARLEZO.Render.Shared.Descriptions
{
}
