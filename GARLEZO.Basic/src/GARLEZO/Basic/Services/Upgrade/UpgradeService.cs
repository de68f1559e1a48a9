/*
 * Holds the static upgrade state that UpgradeS reads and writes, and checks for plugin updates.
 * FirstMustUpgrade starts as null until the client check settles it. UpgradeTip records an
 * optional version that was found without showing a window, and the next client callback consumes
 * ForceShowAsOptional. The plugin check requests the list, keeps the newest non-test entry for
 * each software name, and raises PluginUpdateAvailable once for each, leaving the decision to
 * install to subscribers.
 */
using SolreRa.Shared.Recorder;
using GARLEZO.Basic.Models.LocalStorage;
using GARLEZO.Basic.Models.ShowMsg;
using GARLEZO.Basic.Services.Extends;
using GARLEZO.Basic.Services.Languages;
using GARLEZO.Basic.Services.WebApis;
using GARLEZO.Basic.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GARLEZO.Basic.Services.Upgrade
{
    /// <summary>
    /// 升级业务类
    /// </summary>
    public class UpgradeService
    {
        /// <summary>
        /// 启用升级
        /// <para>升级提示显示为升级</para>
        /// </summary>
        public static bool UseUpgrade;

        /// <summary>
        /// 插件更新事件参数
        /// </summary>
        public class PluginUpdateEventArgs : EventArgs
        {
            /// <summary>
            /// Carries one server entry, already reduced to the newest version for its software
            /// name.
            /// </summary>
            public UpgradeModel PluginUpdate { get; }
            public PluginUpdateEventArgs(UpgradeModel pluginUpdate)
            {
                PluginUpdate = pluginUpdate;
            }
        }

        /// <summary>
        /// 插件更新可用事件
        /// </summary>
        public static event EventHandler<PluginUpdateEventArgs> PluginUpdateAvailable;

        /// <summary>
        /// 是否启用插件自动更新
        /// </summary>
        public static bool EnablePluginAutoUpdate { get; set; } = true;

        /// <summary>
        /// 客户端类型
        /// </summary>
        public static int ClientCategory { get; set; }

        /// <summary>
        /// 是否第一次要求强制升级
        /// </summary>
        public static bool? FirstMustUpgrade { get; set; }

        /// <summary>
        /// 升级提示
        /// </summary>
        public static bool UpgradeTip { get; set; }

        /// <summary>
        /// 是否强制以可选升级提示
        /// <para>用于通知区域升级调用</para>
        /// </summary>
        public static bool ForceShowAsOptional { get; set; }



        /// <summary>
        /// 函数 - 忽略升级
        /// </summary>
        public static void IgnoredThisVersion()
        {
            // Changes only the in-memory record. UpgradeCallback checks this flag together with
            // NewVersion to skip prompting for that optional version again.
            if (LocalStorage.UpgradeInfo != null)
            {
                //需要添加忽略版本
                LocalStorage.UpgradeInfo.IsIgnored = true;
            }
        }

        /// <summary>
        /// 检查插件更新
        /// </summary>
        /// <param name="appType">应用类型</param>
        /// <param name="pluginType">插件类型</param>
        public static void CheckPluginUpgrade(int appType = 2, int pluginType = 3)
        {
            // 检查是否启用插件自动更新
            if (!EnablePluginAutoUpdate)
            {
                // With auto update off, no request is sent and no event is raised.
                IRecorderHasCallerEx.Log(Logger.Info, $"【插件管理】插件自动更新已禁用", "CheckPluginUpgrade");
                return;
            }

            IRecorderHasCallerEx.LogFast(Logger.Info, $"【插件管理】开始检查插件更新", new LoggerArgs(
                $"应用类型:{appType}",
                $"插件类型:{pluginType}"), "CheckPluginUpgrade");
            var pluginUpgradeItem = new GetPluginUpgradeItem(appType, pluginType);
            pluginUpgradeItem.Complated += PluginUpgradeItem_Completed;
            // Only completion raises events; errors and exceptions are just logged.
            pluginUpgradeItem.Errored += (ss, ee) =>
            {
                IRecorderHasCallerEx.LogFast(Logger.Error, $"【插件管理】插件更新检查失败", new LoggerArgs("错误信息:" + ee.RawData), "CheckPluginUpgrade");
            };
            pluginUpgradeItem.Exception += (ss, ee) =>
            {
                IRecorderHasCallerEx.LogFast(Logger.Error, $"【插件管理】插件更新检查异常", new LoggerArgs("异常详情:" + ee.Exception.ToString()), "CheckPluginUpgrade");
            };
            pluginUpgradeItem.Start();
        }

        /// <summary>
        /// 插件更新检查完成回调
        /// </summary>
        private static void PluginUpgradeItem_Completed(object sender, ApiEventArgs<ApiResultBasic<List<UpgradeModel>>> e)
        {
            try
            {
                // An empty list only logs. A list made up entirely of test entries logs the count
                // and then raises nothing.
                if (e.ResultData.Data.Count > 0)
                {
                    IRecorderHasCallerEx.LogFast(Logger.Info, $"【插件管理】发现插件更新候选", new LoggerArgs($"插件数量:{e.ResultData.Data.Count}"), "PluginUpgradeItem_Completed");
                    // 过滤测试版本
                    e.ResultData.Data.RemoveAll(p => p.TestMode);
                    // 按插件名称和版本号分组，每个插件名称保留最新版本
                    var localDataNoTest = e.ResultData.Data
                        .GroupBy(p => p.Software ?? "unknown")
                        .Select(g => g.OrderByDescending(p => p.Version).First())
                        .ToList();
                    // Example: A 1.0, A 1.2, B 2.0 and an unnamed 0.5 give three entries: A 1.2, B
                    // 2.0, and 0.5 under unknown.
                    IRecorderHasCallerEx.LogFast(Logger.Info, $"【插件管理】分组后插件数量", new LoggerArgs($"插件数量:{localDataNoTest.Count}"), "PluginUpgradeItem_Completed");
                    foreach (var localData in localDataNoTest)
                    {
                        IRecorderHasCallerEx.LogFast(Logger.Info, $"【插件管理】发现插件更新", new LoggerArgs("插件名称:" + (localData.Software ?? "未知插件"), "版本号:" + (localData.Version?.ToString() ?? "未知版本")), "PluginUpgradeItem_Completed");
                        
                        // Raised with a null sender, once per software name, with no comparison
                        // against installed versions here.
                        PluginUpdateAvailable?.Invoke(null, new PluginUpdateEventArgs(localData));
                    }
                }
                else
                {
                    IRecorderHasCallerEx.Log(Logger.Info, $"【插件管理】没有发现插件更新", "PluginUpgradeItem_Completed");
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling the response, such as a null Data list, is logged
                // rather than thrown back to the request.
                IRecorderHasCallerEx.LogFast(Logger.Error, "【插件管理】处理插件更新响应时出错", new LoggerArgs("异常详情:" + ex.ToString()), "PluginUpgradeItem_Completed");
            }
        }
    }
}
