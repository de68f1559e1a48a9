using GARLEZO.Basic.Services.WebApis;
using System;
using System.Collections.Generic;

namespace GARLEZO.Renders.WebItems.Tasks
{
    /// <summary>
    /// Settings of the "96" fast-render pack campaign as name → value, for example
    /// "96.render.time.can.buy" → "true".
    /// </summary>
    public class GetRender96SettingItem : ApiBasicItemResultData<Dictionary<string, string>>
    {
        public GetRender96SettingItem()
        {
            Url = "api/v1/quavera/task/render96/setting";
        }

        /// <summary>
        /// The setting as a bool ("true"/"1" or "false"/"0", any case); defaultValue when it is
        /// missing or not a bool.
        /// </summary>
        public static bool GetSettingBool(Dictionary<string, string> settings, string name, bool defaultValue)
        {
            if (settings == null || !settings.TryGetValue(name, out var value) || value == null)
            {
                return defaultValue;
            }
            value = value.Trim();
            if (value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (value == "0" || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return defaultValue;
        }
    }
}
