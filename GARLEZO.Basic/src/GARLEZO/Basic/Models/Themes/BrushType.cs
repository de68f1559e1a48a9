/*
 * Four brush kinds, SolidColor first at zero, so a default value means SolidColor.
 */
namespace GARLEZO.Basic.Models.Themes
{
    public enum BrushType
    {
        SolidColor,
        LinearGradient,
        RadialGradient,
        Image
    }
}
