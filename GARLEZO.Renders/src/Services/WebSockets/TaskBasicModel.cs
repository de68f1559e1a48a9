/*
 * Holds the ID shared by the task models derived from it.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class TaskBasicModel
    {
        public long ID { get; set; }
    }
}
