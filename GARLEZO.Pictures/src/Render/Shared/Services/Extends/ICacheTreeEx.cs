/*
 * Typed readers over an ICacheTree's default section: each one fetches the string value and
 * converts it to a bool, double or int.
 */
using System;

namespace GARLEZO.Render.Shared.Services.Extends
{
    public static class ICacheTreeEx
    {
        /// <summary>
        /// Only "true" or "1", in any letter case, give true; any other text gives false. A null
        /// value makes ToLower throw NullReferenceException.
        /// </summary>
        public static bool GetBooleanFromDefaultSection(this Models.ICacheTree tree, string key)
        {
            var value = tree.GetValueFromDefaultSection(key).ToLower();
            if (value == "true" || value == "1")
                return true;
            else
                return false;
        }
        public static double GetDoubleFromDefaultSection(this Models.ICacheTree tree, string key)
        {
            // The invariant culture reads "1.5" the same whatever the machine's decimal separator.
            return Double.Parse(tree.GetValueFromDefaultSection(key), System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// int.Parse uses the current culture, and the catch rethrows unchanged. "42" gives 42,
        /// while "4.2" raises FormatException to the caller.
        /// </summary>
        public static int GetInt32FromDefaultSection(this Models.ICacheTree tree, string key)
        {
            var text = tree.GetValueFromDefaultSection(key);
            try
            {
                return int.Parse(text);
            }
            catch(Exception)
            {
                throw;
            }
        }
    }
}
