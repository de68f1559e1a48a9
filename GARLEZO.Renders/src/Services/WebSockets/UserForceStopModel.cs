/*
 * Adds to the inherited ID a UserForceStop integer value.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class UserForceStopModel : TaskBasicModel
    {
        public int UserForceStop { get; set; }
    }
}
