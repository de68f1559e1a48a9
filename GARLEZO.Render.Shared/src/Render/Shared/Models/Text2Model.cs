/*
 * Plain data holder for two string properties with no behavior.
 */
namespace GARLEZO.Render.Shared.Models
{
    public class Text2Model
    {
        public string P1 { get; set; }

        public string P2 { get; set; }
    }
}
