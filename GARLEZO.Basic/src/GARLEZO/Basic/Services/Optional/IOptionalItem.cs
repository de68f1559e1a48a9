using System.Collections.Generic;

namespace GARLEZO.Basic.Services.Optional
{
    public interface IOptionalItem
    {
        /// <summary>
        /// 获取主体数据
        /// </summary>
        /// <returns></returns>
        Dictionary<string, object> GetBodyData();

        /// <summary>
        /// Returns a copy for editing so changes can be dropped without touching the original.
        /// </summary>
        IOptionalItem CopyEditObject();

        /// <summary>
        /// 判断是否是当前对象
        /// </summary>
        /// <returns></returns>
        bool IsCurrent();
    }
}
