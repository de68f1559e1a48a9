/*
 * One entry of that array: a sub-account ID and its task priority.
 */
namespace GARLEZO.Renders.WebItems.Profiles
{
    public class SetSubuserPriorityModel
    {
        public long ID { get; set; }
        public int TaskPriority { get; set; }
    }
}
