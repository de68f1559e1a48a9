/*
 * Loads the tip settings once from plugintips.json in the application base directory and keys them
 * by Code. Every later call returns the same cached dictionary.
 */
using GARLEZO.RenderConfig.Commons.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace GARLEZO.RenderConfig.Commons.Services
{
    /// <summary>
    /// 提示配置服务类
    /// </summary>
    public static class TipConfigService
    {
        private static Dictionary<string, TipConfig> tipConfigMap;
        private const string DicFilename = "plugintips.json";
        public static Dictionary<string, TipConfig> GetTipConfigMap()
        {
            if (tipConfigMap == null)
            {
                tipConfigMap = new Dictionary<string, TipConfig>();
                var jsonPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DicFilename);
                // If the file is missing, the map stays empty but is still cached, so the file is
                // not checked again.
                if (File.Exists(jsonPath))
                {
                    var tips = JsonConvert.DeserializeObject<List<TipConfig>>(File.ReadAllText(jsonPath));
                    foreach (var tip in tips)
                    {
                        // Add throws if two entries share the same Code.
                        tipConfigMap.Add(tip.Code, tip);
                    }
                }
            }
            return tipConfigMap;
        }
    }
}
