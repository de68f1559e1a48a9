/*
 * One entry of the list that GetCanUsedIPListItem reads back; every field binds by its own name.
 */
using Newtonsoft.Json;

namespace GARLEZO.Renders.WebItems.Tasks
{
    public class CanUsedResultItemModel
    {
        public string IP { get; set; }
        public string Name { get; set; }
        public int ISP { get; set; }
        public int link_type { get; set; }
        public int suggestion { get; set; }
        public string suggestion_interface { get; set; }
    }
}
