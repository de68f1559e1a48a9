/*
 * Holds an old and a new level as whole numbers.
 */
namespace GARLEZO.Renders.Services.WebSockets
{
    public class LevelModel
    {
        public int OldLevel { get; set; }
        public int NewLevel { get; set; }
    }
}
