/*
 * Declares one read-write boolean property that implementing types must provide.
 */
namespace GARLEZO.Basic.Services.WebApis {

    public interface ICanUsedCoolHostItem {
        /// <summary>
        /// 使用冷库地址
        /// </summary>
        bool UsedCoolHost { get; set; }
    }

}
