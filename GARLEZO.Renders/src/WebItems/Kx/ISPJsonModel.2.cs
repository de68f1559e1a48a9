/*
 * Holds the last ISP and the last selected ISP as strings.
 */
namespace GARLEZO.Renders.WebItems.Kx
{
    public class ISPJsonModel
    {
        public string LastISP { get; set; }

        public string LastSelectedISP { get; set; }
    }
}
