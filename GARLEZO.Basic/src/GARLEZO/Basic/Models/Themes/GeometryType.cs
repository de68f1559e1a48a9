/*
 * Only one kind, Path, which is therefore also the default value.
 */
namespace GARLEZO.Basic.Models.Themes
{
    public enum GeometryType
    {
        Path,
    }
}
