/*
 * Declares a mutable JSON object built on IJsonBase: adding null, decimal, text, boolean or nested
 * JSON properties under a key, and removing a property by key.
 */
using Newtonsoft.Json.Linq;

namespace GARLEZO.Client.Renders
{
    public interface IJsonObject : IJsonBase
    {
        void AddPropertyNull(string key);

        void AddPropertyNumber(string key, decimal value);

        void AddPropertyText(string key, string value);

        void AddPropertyBoolean(string key, bool value);

        void AddPropertyJson(string key, IJsonBase value);

        void RemoveProperty(string key);
    }
}
