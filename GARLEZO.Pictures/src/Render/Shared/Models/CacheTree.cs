/*
 * Keeps named sections of string key/value pairs and reads or writes them as INI-style text or
 * JSON. Each section's Items list holds the pairs in insertion order and is what gets saved, while
 * its Keys set answers "is this key present" quickly; every method that adds or removes a key
 * updates both. A current default section, set by ChangeDefaultSection, lets the *DefaultSection
 * methods work without naming a section. The INI loader relies on this: each header line becomes
 * the default section, and the key=value lines after it are added there.
 */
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
        /// Maps section name to its model, using the default case-sensitive string comparer.
        /// </summary>
        Dictionary<string, SectionModel> _cache;
        /// <summary>
        /// Null until ChangeDefaultSection gets a non-empty name; until then AddToDefaultSection
        /// returns 5, RemoveFromDefaultSection does nothing and GetValueFromDefaultSection returns
        /// null.
        /// </summary>
        string DefaultSection;
        public CacheTree()
        {
            _cache = new Dictionary<string, SectionModel>();
        }

        #region 读取文件存储相关
        /// <summary>
        /// Backslashes are doubled before newlines are escaped, so the backslashes added for
        /// newlines are not doubled again. For example, a real newline becomes backslash + n, and a
        /// literal backslash + n becomes two backslashes + n. Null or empty text is written as an
        /// empty string.
        /// </summary>
        private static string IniEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
        }
        /// <summary>
        /// Reads left to right and consumes each escape pair as a unit, so backslash, backslash, n
        /// decodes to a literal backslash followed by n, not to a newline. An unknown escape, or a
        /// lone backslash at the end, is copied unchanged.
        /// </summary>
        private static string IniDecode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    var n = text[i + 1];
                    if (n == '\\') { sb.Append('\\'); i++; continue; }
                    if (n == 'n') { sb.Append('\n'); i++; continue; }
                    if (n == 'r') { sb.Append('\r'); i++; continue; }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns null when the file is missing. Lines before the first header are dropped,
        /// because AddToDefaultSection returns 5 while no default section is set. Lines without '='
        /// are ignored. A repeated key in one section keeps the last value.
        /// </summary>
        public static CacheTree LoadCacheFromIni(string filename)
        {
            if (!File.Exists(filename))
                return null;
            var lines = File.ReadAllLines(filename);
            var tree = new CacheTree();
            for (int i = 0; i < lines.Length; i++)
            {
                var l = lines[i];
                // An empty header "[]" is ignored by ChangeDefaultSection, so the keys after it go
                // to the previous section.
                if (l.StartsWith("[") && l.EndsWith("]"))
                {
                    tree.ChangeDefaultSection(l.Substring(1, l.Length - 2));
                }
                else if (l.StartsWith("#") || l.StartsWith(";"))
                    continue;
                // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Add trims the
                // key but stores the value as it is.
                var equaliIndex = l.IndexOf('=');
                if (equaliIndex != -1)
                {
                    var strs = new string[2] { l.Substring(0, equaliIndex), l.Substring(equaliIndex + 1) };
                    tree.AddToDefaultSection(IniDecode(strs[0]), IniDecode(strs[1]));
                }
            }
            return tree;
        }
        /// <summary>
        /// Each section is written as its header followed by its items in Items order, and the file
        /// is overwritten. A section with no items writes only its header; LoadCacheFromIni creates
        /// a section only when a key is added to it, so such a section is not restored.
        /// </summary>
        public void SaveCacheToIni(string filename)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in _cache)
            {
                sb.AppendLine("[" + kv.Key + "]");
                foreach (var a in kv.Value.Items)
                    sb.AppendLine(IniEncode(a.Key) + "=" + IniEncode(a.Value));
            }
            File.WriteAllText(filename, sb.ToString());
        }

        public static CacheTree LoadCacheFromJson(string filename)
        {
            if (!File.Exists(filename))
                return null;
            return LoadFromJsonText(File.ReadAllText(filename));
        }

        /// <summary>
        /// Only Items are serialized, because SectionModel.Keys is marked JsonIgnore.
        /// </summary>
        public string ToJsonText()
        {
            return JsonConvert.SerializeObject(_cache);
        }

        /// <summary>
        /// JSON text that deserializes to null, such as "null", gives an empty tree. Keys is not
        /// stored in the JSON, so it is rebuilt here from Items. Keys are taken as stored, without
        /// the trimming and comment checks that Add applies.
        /// </summary>
        public static CacheTree LoadFromJsonText(string text)
        {
            var tree = new CacheTree();
            tree._cache = JsonConvert.DeserializeObject<Dictionary<string, SectionModel>>(text);
            if (tree._cache == null)
                tree._cache = new Dictionary<string, SectionModel>();

            foreach (var kv in tree._cache)
            {
                var deleteIndexs = new List<int>();
                var idx = 0;
                foreach (var item in kv.Value.Items)
                {
                    // A key already in the set marks a later duplicate; the first occurrence is
                    // kept. For items a, b, a, deleteIndexs is [2], leaving a, b.
                    if (kv.Value.Keys.Contains(item.Key))
                    {
                        deleteIndexs.Add(idx);
                    }
                    else
                    {
                        kv.Value.Keys.Add(item.Key);
                    }
                    idx++;
                }
                if (deleteIndexs.Count > 0)
                {
                    // Removal runs from the highest index down, so the indexes still waiting to be
                    // removed stay valid.
                    for (int i = deleteIndexs.Count - 1; i >= 0; i--)
                    {
                        var index = deleteIndexs[i];
                        kv.Value.Items.RemoveAt(index);
                    }
                }
            }
            return tree;
        }
        public void SaveCacheToJson(string filename)
        {
            File.WriteAllText(filename, ToJsonText());
        }
        #endregion

        /// <summary>
        /// A null or empty name leaves the previous default section in place.
        /// </summary>
        public void ChangeDefaultSection(string section)
        {
            if (string.IsNullOrEmpty(section))
                return;

            DefaultSection = section;
        }
        /// <summary>
        /// 添加指定段落数据
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Add(string section, string key, string value)
        {
            // Return codes: 0 means added or updated, 1 means the key is empty or whitespace, 2
            // means it starts with a comment mark. The section is created on its first key.
            key = key.Trim();
            if (string.IsNullOrEmpty(key))
                return 1;
            if (key.StartsWith("#") || key.StartsWith(";"))
                return 2;
            SectionModel sectionmap = null;
            if (!_cache.TryGetValue(section, out sectionmap))
            {
                _cache[section] = sectionmap = new SectionModel();
            }
            var exist = sectionmap.Keys.Contains(key);
            

            if (exist)
            {
                // An existing key has its first matching item updated in place, so its position in
                // Items is kept.
                foreach(var k in sectionmap.Items)
                {
                    if(k.Key == key)
                    {
                        k.Value = value;
                        break;
                    }
                }
            }
            else
            {
                sectionmap.Keys.Add(key);
                sectionmap.Items.Add(new SectionItemModel { Key = key, Value = value });
            }
            return 0;
        }
        /// <summary>
        /// 添加默认段落数据，需要指定默认段落前先调用ChangeDefaultSection
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int AddToDefaultSection(string key, string value)
        {
            if (string.IsNullOrEmpty(DefaultSection))
                return 5;
            return Add(DefaultSection, key, value);
        }
        /// <summary>
        /// 队列删除指定段落（如果存在的话）
        /// </summary>
        /// <param name="section"></param>
        public void RemoveSection(string section)
        {
            _cache.Remove(section);
        }

        /// <summary>
        /// 队列删除指定段落的某对（如果存在的话）
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        public void Remove(string section, string key)
        {
            SectionModel sectionmap = null;
            // Both Keys and Items lose the key. The key is not trimmed here, unlike in Add.
            if (_cache.TryGetValue(section, out sectionmap))
            {
                if (sectionmap.Keys.Contains(key))
                {
                    sectionmap.Keys.Remove(key);
                    sectionmap.Items.RemoveAll(m => m.Key == key);
                }
            }
        }
        /// <summary>
        /// 删除默认段落的指定键值对
        /// </summary>
        /// <param name="key"></param>
        public void RemoveFromDefaultSection(string key)
        {
            if (string.IsNullOrEmpty(DefaultSection))
                return;
            Remove(DefaultSection, key);
        }

        /// <summary>
        /// 获取指定段落某键的值
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValue(string section, string key)
        {
            SectionModel sectionmap = null;
            // Returns null for a null or empty section, a missing section or a missing key. The
            // Keys check guarantees that First() finds an item, as long as Keys and Items agree.
            if (!string.IsNullOrEmpty(section) && _cache.TryGetValue(section, out sectionmap))
            {
                if (sectionmap.Keys.Contains(key))
                    return sectionmap.Items.Where(m => m.Key == key).First().Value;
            }
            return null;
        }
        /// <summary>
        /// 获取默认段落指定键
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetValueFromDefaultSection(string key)
        {
            return GetValue(DefaultSection, key);
        }
        /// <summary>
        /// 返回缓存所有段落
        /// </summary>
        /// <returns></returns>
        public List<string> GetSectionList()
        {
            return GetSectionListRegex(null);
        }
        /// <summary>
        /// 返回匹配到正则表达式的段落
        /// </summary>
        /// <param name="regextext"></param>
        /// <returns></returns>
        public List<string> GetSectionListRegex(string regextext)
        {
            // A null pattern returns every section name. Matching is unanchored, so "cam" also
            // matches "mycam2". An invalid pattern makes the Regex constructor throw
            // ArgumentException.
            if (regextext == null)
                return _cache.Keys.ToList();
            var regex = new Regex(regextext);
            return _cache.Keys.Where(m => regex.IsMatch(m)).ToList();
        }
        /// <summary>
        /// 获取指定段落的所有键值队
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public List<string> GetKeyList(string section)
        {
            return GetKeyListRegex(section, null);
        }
        /// <summary>
        /// 返回匹配到正则表达式的键
        /// </summary>
        /// <param name="section"></param>
        /// <param name="regextext"></param>
        /// <returns></returns>
        public List<string> GetKeyListRegex(string section, string regextext)
        {
            List<string> keys = new List<string>();
            SectionModel sectionmap = null;
            if (_cache.TryGetValue(section, out sectionmap))
            {
                // Unlike GetSectionListRegex, an empty pattern also returns all keys. Keys come in
                // Items order, and a missing section gives an empty list.
                if (string.IsNullOrEmpty(regextext))
                {
                    foreach (var l in sectionmap.Items)
                        keys.Add(l.Key);
                }
                else
                {
                    var regex = new Regex(regextext);
                    foreach (var l in sectionmap.Items)
                    {
                        if (regex.IsMatch(l.Key))
                            keys.Add(l.Key);
                    }
                }
            }
            return keys;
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

        public List<string> GetAllValues(string section)
        {
            SectionModel sectionmap;
            if (_cache.TryGetValue(section, out sectionmap))
            {
                // Values come in Items order; a missing section gives an empty list rather than
                // null.
                return sectionmap.Items.Select(m => m.Value).ToList();
            }
            return new List<string>();
        }
    }
}
