/*
 * Adds typed readers to ICacheTree that fetch a default-section value as text and convert it to
 * bool, double or int. None supplies a fallback, so a missing key or unset default section makes
 * each one throw.
 */
using GARLEZO.Render.Shared.Descriptions;
using GARLEZO.Render.Shared.Services.Configs;
using GARLEZO.Render.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace GARLEZO.Render.Shared.Services.Extends
{
    public static class ICacheTreeEx
    {
        public static bool GetBooleanFromDefaultSection(this ICacheTree tree, string key)
        {
            // A null value throws on ToLower. Only "true" or "1", in any letter case, give true,
            // and anything else, including "yes", gives false.
            var tmp = tree.GetValueFromDefaultSection(key).ToLower();
            if (tmp == "true" || tmp == "1") { return true; }
            return false;
        }

        /// <summary>
        /// double.Parse uses the invariant culture, so "1.5" reads the same whatever the
        /// machine's decimal separator.
        /// </summary>
        public static double GetDoubleFromDefaultSection(this ICacheTree tree, string key)
        {
            return double.Parse(tree.GetValueFromDefaultSection(key), CultureInfo.InvariantCulture);
        }

        public static int GetInt32FromDefaultSection(this ICacheTree tree, string key)
        {
            var tmp = tree.GetValueFromDefaultSection(key);

            try
            {
                // int.Parse uses the current culture, unlike the double reader, and throws on
                // null, non-numeric or out-of-range text. The catch rethrows the same exception
                // unchanged.
                return int.Parse(tmp);
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
