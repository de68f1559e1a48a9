/*
 * Supplies a single long Id, which DisFileModel inherits.
 */
namespace GARLEZO.Renders.Models.Commons
{
    public class IdModel
    {
        public long Id { set; get; }
    }
}
