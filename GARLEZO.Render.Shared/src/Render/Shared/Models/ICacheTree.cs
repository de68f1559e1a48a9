/*
 * Declares the contract CacheTree fulfils: storing strings by section and key with a switchable
 * default section, adding, removing and looking up values, listing sections and keys with optional
 * regular expression filters, and saving to INI or JSON. Loading is not part of this contract,
 * since CacheTree provides it only through static factory methods.
 */
using System.Collections.Generic;

namespace GARLEZO.Render.Shared.Models
{
    public interface ICacheTree
    {
        int Add(string section, string key, string value);
        int AddToDefaultSection(string key, string value);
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
        List<string> GetSectionListRegex(string regextext);
        List<string> GetKeyList(string section);
        List<string> GetKeyListRegex(string section, string regextext);
        string ToJsonText();
        bool HasSection(string section);
        bool HasKey(string section, string key);
    }
}
