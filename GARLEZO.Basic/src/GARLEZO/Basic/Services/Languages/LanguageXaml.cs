/*
 * Looks up display texts by key in a JSON table embedded in the assembly and exposes them to XAML
 * through two markup extensions. One extension returns a single text; the other fills up to eight
 * looked-up texts into a format string. Both use the static lookup, which loads the table when the
 * class is first used. When no entry exists, the lookup returns the key itself, so a missing entry
 * shows its key instead of failing.
 */
namespace GARLEZO.Basic.Services.Languages
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Markup;

    public class LanguageExtension : MarkupExtension
    {

        public string LanguageKey { get; set; }

        public LanguageExtension(string key)
        {
            LanguageKey = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Resolved once when the XAML is loaded. The result is a plain string, so the text
            // does not follow later changes to the table.
            return LanguageS.GetConstText(LanguageKey);
        }
    }

    public class LanguageFormatExtension : MarkupExtension
    {
        public string StringFormat { get; set; }
        public string LangKey0 { get; set; }
        public string LangKey1 { get; set; }
        public string LangKey2 { get; set; }
        public string LangKey3 { get; set; }
        public string LangKey4 { get; set; }
        public string LangKey5 { get; set; }
        public string LangKey6 { get; set; }
        public string LangKey7 { get; set; }

        /// <summary>
        /// Keys fill placeholders {0} to {7} in order. A placeholder above {7} makes string.Format
        /// throw FormatException, and a null StringFormat throws ArgumentNullException.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each key is looked up as a language text; unused slots format as empty text.
            return string.Format(StringFormat, Text(LangKey0), Text(LangKey1), Text(LangKey2), Text(LangKey3), Text(LangKey4), Text(LangKey5), Text(LangKey6), Text(LangKey7));
        }

        private static string Text(string key)
        {
            // A null key stays null instead of reaching the lookup, because Dictionary.ContainsKey
            // throws on a null key.
            return key == null ? null : LanguageS.GetConstText(key);
        }
    }

    public static class LanguageS
    {
        /// <summary>
        /// Filled from the embedded zh-CN.json (a flat key to text object) on first use.
        /// </summary>
        internal static Dictionary<string, string> ConstTextMap = Load();

        private static Dictionary<string, string> Load()
        {
            // A missing resource gives a null stream, so the StreamReader constructor throws. The
            // static initializer then fails, and the type cannot be used.
            using (var reader = new System.IO.StreamReader(typeof(LanguageS).Assembly.GetManifestResourceStream("GARLEZO.Basic.Services.Languages.zh-CN.json")))
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
        }

        public static string GetConstText(string key)
        {
            // A null map, as from a JSON null, is tolerated. An unknown key comes back unchanged:
            // GetConstText("Save") gives "Save" when the table has no such entry.
            if (ConstTextMap != null && ConstTextMap.ContainsKey(key))
                return ConstTextMap[key];
            return key;
        }
    }
}
