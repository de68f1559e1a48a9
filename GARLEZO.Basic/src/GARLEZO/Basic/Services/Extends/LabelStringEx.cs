/*
 * Doubles underscores so a WPF label shows them literally; null passes through.
 */
namespace GARLEZO.Basic.Services.Extends
{
    public static class LabelStringEx
    {
        public static string ToLabelShow(this string content)
        {
            return content?.Replace("_", "__");
        }
    }
}
