/*
 * Keeps string values in named sections and reads or writes the whole tree as INI-style text or
 * JSON. Each section holds an ordered item list plus a key set used for membership tests. INI
 * loading walks the file line by line, moving DefaultSection at each header and storing key=value
 * lines through AddToDefaultSection, so loading and the default-section accessors share that
 * state. Add and Remove update Keys and Items together, and JSON loading rebuilds Keys because
 * Keys is never serialized.
 */
using GARLEZO.Render.Shared.Descriptions;
using GARLEZO.Render.Shared.Services.Configs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GARLEZO.Render.Shared.Models
{
    public class CacheTree : ICacheTree
    {
        /// <summary>
        /// Maps section name to its section using the default string comparer, so section names are
        /// case-sensitive.
        /// </summary>
        private Dictionary<string, SectionModel> _cache = null; 

        //[section]key = value
        private string DefaultSection = null;

        public CacheTree()
        {
            _cache = new Dictionary<string, SectionModel>();
        }


        /// <summary>
        /// Backslashes are doubled before line breaks become \n and \r, so the backslashes those
        /// escapes add are not doubled again. Only backslash, LF and CR are escaped, and null or
        /// empty text becomes an empty string.
        /// </summary>
        static string IniEncode(string text)
        {
            if (string.IsNullOrEmpty(text)) { return string.Empty; }
            return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        /// <summary>
        /// Scans left to right, and a backslash followed by r, n or a second backslash consumes
        /// both characters. Any other backslash, including a trailing one, is kept as is. For
        /// example, the three characters backslash, backslash, n decode to backslash then a literal
        /// n, not to a line break.
        /// </summary>
        static string IniDecode(string text)
        {
            if (string.IsNullOrEmpty(text)) { return string.Empty; }
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length)
                {
                    var next = text[i + 1];
                    if (next == 'r') { result.Append('\r'); i++; continue; }
                    if (next == 'n') { result.Append('\n'); i++; continue; }
                    if (next == '\\') { result.Append('\\'); i++; continue; }
                }
                result.Append(text[i]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns null, not an empty tree, when the file is missing. Lines are not trimmed, so
        /// leading whitespace stops a line being read as a header or comment. Pairs that appear
        /// before any header are dropped, because AddToDefaultSection returns 5 while no section is
        /// set.
        /// </summary>
        public static CacheTree LoadCacheFromIni(string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }

            var lines = File.ReadAllLines(filename);
            var cfg = new CacheTree();

            for (int i = 0; i < lines.Length; i++)
            {
                var item = lines[i];


                // A header "[]" leaves the previous section current, because ChangeDefaultSection
                // ignores empty names.
                if (item.StartsWith("[") && item.EndsWith("]"))
                {
                    cfg.ChangeDefaultSection(item.Substring(1, item.Length - 2));
                }
                else if (item.StartsWith("#") || item.StartsWith(";"))
                {
                    continue;
                }

                // Splits at the first '=', so the value may itself contain '='. Lines without '='
                // are ignored.
                var index = item.IndexOf('=');

                if (index != -1)
                {
                    // When a key repeats within a section, Add overwrites the stored value, so the
                    // last occurrence in the file wins. Add also trims the decoded key but not the
                    // value.
                    cfg.AddToDefaultSection(
                        IniDecode(item.Substring(0, index)),
                        IniDecode(item.Substring(index + 1)));
                }
            }

            return cfg;
        }


        /// <summary>
        /// Writes every section header followed by its items in list order, including headers of
        /// empty sections, and replaces the file. Section names are written without escaping, and
        /// comments read at load time are not kept.
        /// </summary>
        public void SaveCacheToIni(string filename)
        {
            var tmp = new StringBuilder();
            foreach (var items in _cache)
            {
                tmp.AppendLine("[" + items.Key + "]");
                foreach (var item in items.Value.Items)
                {
                    tmp.AppendLine(IniEncode(item.Key) + "=" + IniEncode(item.Value));
                }
            }

            File.WriteAllText(filename, tmp.ToString());
        }

        public static CacheTree LoadCacheFromJson(string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }
            return LoadFromJsonText(File.ReadAllText(filename));
        }

        public string ToJsonText()
        {
            // Keys carries JsonIgnore, so the output holds only each section's Items as Key/Value
            // pairs.
            return JsonConvert.SerializeObject(_cache);
        }

        public static CacheTree LoadFromJsonText(string text)
        {
            var tree = new CacheTree();
            // Deserializing leaves each section's Keys as the empty set made by the SectionModel
            // constructor, so the loop below must fill it.
            tree._cache = JsonConvert.DeserializeObject<Dictionary<string, SectionModel>>(text);
            // JSON null text yields a null dictionary, which is replaced by an empty one.
            if (tree._cache == null) { tree._cache = new Dictionary<string, SectionModel>(); }

            //Remove Duplicate keys
            foreach (var item in tree._cache)
            {
                // Rebuilds Keys and records the index of every later repeat, so the first
                // occurrence wins, unlike INI loading. Keys are not trimmed or filtered here as
                // Add does.
                List<int> removeIndexes = new List<int>();

                int index = 0;
                foreach (var subitem in item.Value.Items)
                {
                    if (item.Value.Keys.Contains(subitem.Key))
                    {
                        removeIndexes.Add(index);
                    }
                    else
                        item.Value.Keys.Add(subitem.Key);
                    index++;
                }
                if (removeIndexes.Count > 0)
                {
                    // Removes from the highest index down so the indexes still waiting point at
                    // the same items. For example, keys a,b,a,c,a give indexes [2,4]; removing 4
                    // and then 2 leaves a,b,c.
                    for (var i = removeIndexes.Count - 1; i >= 0; i--)
                    {
                        var itemIndex = removeIndexes[i];
                        item.Value.Items.RemoveAt(itemIndex);
                    }
                }
            }
            return tree;
        }

        public void SaveCacheToJson(string filename)
        {
            File.WriteAllText(filename, ToJsonText());
        }

        /// <summary>
        /// Null or empty names are ignored and the current section is kept. DefaultSection stays
        /// null until this sets it, and the default-section methods check for that.
        /// </summary>
        public void ChangeDefaultSection(string section)
        {
            if (string.IsNullOrEmpty(section)) { return; }
            DefaultSection = section;
        }

        /// <summary>
        /// Returns 0 on success, 1 when the trimmed key is empty, and 2 when it starts with # or ;.
        /// Saved to INI, such a key would start a comment line and be skipped on load. The key must
        /// not be null because Trim is called on it, and the value is stored untrimmed.
        /// </summary>
        public int Add(string section, string key, string value)
        {
            key = key.Trim();
            if (string.IsNullOrEmpty(key))
            {
                return 1;
            }
            if (key.StartsWith("#") || key.StartsWith(";"))
            {
                return 2;
            }

            SectionModel sectionmodel = null;
            if (!_cache.TryGetValue(section, out sectionmodel))
            {
                _cache[section] = sectionmodel = new SectionModel();
            }

            // An existing key has the value of its first matching item replaced in place, so the
            // item keeps its position.
            if (sectionmodel.Keys.Contains(key))
            {
                //Update value
                foreach (var item in sectionmodel.Items)
                {
                    if (item.Key == key)
                    {
                        item.Value = value;
                        break;
                    }
                }
            }
            else
            {
                sectionmodel.Keys.Add(key);
                sectionmodel.Items.Add(new SectionItemModel()
                {
                    Key = key,
                    Value = value,
                });
            }
            return 0;
        }

        /// <summary>
        /// Returns 5 when no default section is set, otherwise Add's code.
        /// </summary>
        public int AddToDefaultSection(string key, string value)
        {
            if (string.IsNullOrEmpty(DefaultSection))
            {
                return 5;
            }
            return Add(DefaultSection, key, value);
        }

        public void RemoveSection(string section)
        {
            _cache.Remove(section);
        }

        /// <summary>
        /// Does nothing when the section or key is absent, and leaves the section in place even if
        /// it becomes empty.
        /// </summary>
        public void Remove(string section, string key)
        {
            SectionModel sectionmodel;
            if (_cache.TryGetValue(section, out sectionmodel))
            {
                if (sectionmodel.Keys.Contains(key))
                {
                    sectionmodel.Keys.Remove(key);
                    // RemoveAll drops every item with the key, so no item outlives its entry in
                    // Keys.
                    sectionmodel.Items.RemoveAll(m => m.Key == key);
                }
            }
        }

        public void RemoveFromDefaultSection(string key)
        {
            if (string.IsNullOrEmpty(DefaultSection)) { return; }
            Remove(DefaultSection, key);
        }

        /// <summary>
        /// Returns null for a null or empty section, a missing section or a missing key. A key
        /// stored with a null value looks the same as a missing one.
        /// </summary>
        public string GetValue(string section, string key)
        {
            SectionModel sectionmodel;
            if (!string.IsNullOrEmpty(section))
            {
                if (_cache.TryGetValue(section, out sectionmodel))
                {
                    if (sectionmodel.Keys.Contains(key))
                    {
                        // Keys contains the key, so at least one item matches and First does not
                        // throw.
                        return sectionmodel.Items.Where(m => m.Key == key).First().Value;
                    }
                }
            }
            
            return null;
        }

        public string GetValueFromDefaultSection(string key)
        {
            return GetValue(DefaultSection, key);
        }

        public List<string> GetSectionList()
        {
            return GetSectionListRegex(null);
        }

        /// <summary>
        /// A null pattern returns every section name. Any other pattern, even an empty one, is
        /// compiled and matched unanchored, so "net" matches both "network" and "subnet".
        /// </summary>
        public List<string> GetSectionListRegex(string regextext)
        {
            if (regextext == null)
            {
                return _cache.Keys.ToList();
            }
            var regex = new Regex(regextext);
            return _cache.Keys.Where(m => regex.IsMatch(m)).ToList();
        }

        public List<string> GetKeyList(string section)
        {
            return GetKeyListRegex(section, null);
        }

        /// <summary>
        /// Returns keys in item order, or an empty list for a missing section. Here a null or empty
        /// pattern both mean no filtering.
        /// </summary>
        public List<string> GetKeyListRegex(string section, string regextext)
        {
            var list = new List<string>();
            SectionModel sectionmodel;
            if (_cache.TryGetValue(section, out sectionmodel))
            {
                if (string.IsNullOrEmpty(regextext))
                {
                    foreach (var item in sectionmodel.Items)
                    {
                        list.Add(item.Key);
                    }
                }
                else
                {
                    var regex = new Regex(regextext);
                    foreach (var item in sectionmodel.Items)
                    {
                        if (regex.IsMatch(item.Key))
                        {
                            list.Add(item.Key);
                        }
                    }
                }
            }
            return list;
        }

        public string GetDefaultSection()
        {
            return DefaultSection;
        }

        public bool HasSection(string section)
        {
            return _cache.ContainsKey(section);
        }

        public bool HasKey(string section, string key)
        {
            return _cache.ContainsKey(section) && _cache[section].Keys.Contains(key);
        }

        /// <summary>
        /// Values come back in item order, and a missing section gives an empty list rather than
        /// null.
        /// </summary>
        public List<string> GetAllValues(string section)
        {
            SectionModel sectionmodel;
            if (_cache.TryGetValue(section, out sectionmodel))
            {
                return sectionmodel.Items.Select(m => m.Value).ToList();
            }
            return new List<string>();
        }
    }
}
