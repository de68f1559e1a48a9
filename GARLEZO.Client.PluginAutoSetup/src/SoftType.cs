/*
 * Declares two enums with the same three members, Max, Maya and C4D, in separate namespaces.
 */
namespace GARLEZO
{
    public enum RenderSoftType
    {
        Max,
        Maya,
        C4D
    }
}

namespace GARLEZO.Client.PluginAutoSetup
{
     public enum SoftType
    {
        Max,
        Maya,
        C4D
    }
}
