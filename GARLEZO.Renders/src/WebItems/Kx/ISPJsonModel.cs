/*
 * Plain holder for two strings, LastISP and LastSelectedISP.
 */
namespace GARLEZO.Renders.WebItems.Kx
{
    public class ISPJsonModel
    {
        public string LastISP { get; set; }
        public string LastSelectedISP { get; set; }
    }
}
