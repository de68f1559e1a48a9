/*
 * Adds a dictionary lookup that returns a caller-chosen fallback, or the type's default, when the
 * key is absent instead of throwing.
 */
using System.Collections.Generic;

namespace GARLEZO.Basic.Services.Extends
{
    public static class IDictionaryEx
    {
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue defaultValue = default(TValue))
        {
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            return defaultValue;
        }
    }
}
