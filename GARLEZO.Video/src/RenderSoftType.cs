using GARLEZO.Renders.WebItems.Tasks;
using System.Resources;

namespace GARLEZO
{
    /// <summary>
    /// 渲染的软件类型
    /// </summary>
    public enum RenderSoftType
    {
        /// <summary>
        /// Max
        /// </summary>
        Max = 0,
        /// <summary>
        /// Maya
        /// </summary>
        Maya = 1,
        /// <summary>
        /// Cinema4D
        /// </summary>
        C4D = 2,
    }


}
