/*
 * Declares the contract for a string store organised as sections of keys with values. It can be
 * written out as an INI file, a JSON file or JSON text. Every member that names a DefaultSection
 * works like its section-taking counterpart on the current default section. Sections and keys can
 * be listed in full or filtered by a regular expression passed as text.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using GARLEZO.Render.IniFile;

namespace GARLEZO.Render.Shared.Models
{
    public interface ICacheTree
    {
        int Add(string section, string key, string value);
        int AddToDefaultSection(string key, string value);
        /// <summary>
        /// Sets the section that every later DefaultSection call uses.
        /// </summary>
        void ChangeDefaultSection(string section);
        string GetDefaultSection();

        string GetValue(string section, string key);
        List<string> GetAllValues(string section);
        string GetValueFromDefaultSection(string key);
        void Remove(string section, string key);
        void RemoveFromDefaultSection(string key);
        void RemoveSection(string section);

        void SaveCacheToIni(string filename);
        void SaveCacheToJson(string filename);

        List<string> GetSectionList();
        /// <summary>
        /// Takes the pattern as a string, not a compiled Regex.
        /// </summary>
        List<string> GetSectionListRegex(string regextext);

        List<string> GetKeyList(string section);
        List<string> GetKeyListRegex(string section, string regextext);

        string ToJsonText();

        bool HasSection(string section);
        bool HasKey(string section, string key);

    }
}
