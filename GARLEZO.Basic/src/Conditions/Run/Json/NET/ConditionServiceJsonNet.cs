/*
 * Resolves condition operands out of Newtonsoft.Json trees. It is a JSON-specific
 * ConditionService: the inherited evaluation calls these overrides to read a variable, check
 * membership and turn constants into lists. GetVariableValue walks a property path through nested
 * JObjects and converts the final token only when its JSON type fits the requested PropertyType,
 * returning null otherwise. CalcOperaHas answers key-or-element membership, while GetArray and
 * GetList turn JSON text, JArrays or ready lists into typed lists.
 */
using Conditions.Model.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Conditions.Run.Json.NET
{
    public class ConditionServiceJsonNet : ConditionService
    {
        /// <summary>
        /// Decides membership only when the left side is a JObject or JArray and the right side is
        /// a string; any other pairing falls through to null.
        /// </summary>
        protected override bool? CalcOperaHas(object newleft, object newright)
        {
            if (newleft is JObject || newleft is JArray)
            {
                if (newright is string vright)
                {
                    if (newleft is JObject jobj)
                    {
                        // For an object, "has" means the string names a top-level key, e.g.
                        // {"a":1} has "a" but not "1".
                        return jobj.ContainsKey(vright);
                    }
                    else if (newleft is JArray jarray)
                    {
                        // The string is wrapped as a JValue and deep-compared, so only string
                        // elements match: ["1"] has "1", but [1] does not.
                        return jarray.Any(m => JToken.DeepEquals(m, new JValue(vright)));

                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Accepts JSON array text, a JArray or an existing List&lt;T&gt;; null or any other type
        /// yields null.
        /// </summary>
        protected override List<T> GetArray<T>(object valueright)
        {
            if (valueright != null)
            {
                if (valueright is string vstr)

                {
                    // Malformed text makes the deserializer throw, and the literal text "null"
                    // comes back as a null list.
                    return JsonConvert.DeserializeObject<List<T>>(vstr);

                }
                else if (valueright is JArray jarraay)
                {
                    return jarraay.ToObject<List<T>>();
                }
                else if (valueright is List<T> list)
                {
                    // An "arrn:" or "arrt:" constant, already read as a list.
                    return list;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null whenever the parent is not a JObject, a path step is missing or not an
        /// object, or the last token's JSON type does not fit the requested type.
        /// </summary>
        public override object GetVariableValue(object parent, List<string> proplist, PropertyType type)
        {

            if (parent == null)
            {
                return null;
            }
            if (parent is JObject json)
            {
                {
                    // With an empty path the parent itself is the value, but only when an Object
                    // is asked for; every other type gets null.
                    if (proplist == null || proplist.Count == 0)
                    {
                        if (type == PropertyType.Object)
                        {
                            return parent;
                        }
                    }
                    else
                    {
                        var obj = json;
                        // Every segment but the last must lead to a nested JObject; a path through
                        // an array or a scalar stops here with null.
                        for (int i = 0; i < proplist.Count - 1; i++)
                        {
                            var item = proplist[i];
                            if (obj.TryGetValue(item, out var token) && token is JObject jobj)
                            {
                                obj = jobj;
                            }
                            else
                            {
                                return null;
                            }
                        }
                        // Example: path ["a","b"] with type Number on {"a":{"b":7}} walks into
                        // "a", finds integer 7 and returns 7.0.
                        var last = proplist.Last();
                        if (obj.TryGetValue(last, out var tokenlast))
                        {
                            var val = tokenlast as JValue;
                            // No coercion across types: Text on a number, or Number on a string,
                            // breaks out and ends at null; a JSON null matches no case.
                            switch (type)
                            {
                                case PropertyType.Text:
                                    if (tokenlast.Type == JTokenType.String)
                                    {
                                        return val.Value<string>();
                                    }
                                    break;
                                case PropertyType.Number:
                                    if (tokenlast.Type == JTokenType.Integer)
                                    {
                                        // Integers are widened to double so Number and TextNumber
                                        // results compare as one numeric type.
                                        return (double)val.Value<long>();
                                    }
                                    else if (tokenlast.Type == JTokenType.Float)
                                    {
                                        return val.Value<double>();

                                    }
                                    break;
                                case PropertyType.Boolean:
                                    if (tokenlast.Type == JTokenType.Boolean)
                                    {
                                        return val.Value<bool>();
                                    }
                                    break;
                                case PropertyType.TextNumber:
                                    {
                                        if (tokenlast.Type == JTokenType.String)
                                        {
                                            // A dot is the decimal separator on every machine.
                                            if (double.TryParse(val.Value<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var tx))
                                            {
                                                return tx;
                                            }
                                        }
                                        else if (tokenlast.Type == JTokenType.Integer)
                                        {
                                            return (double)val.Value<long>();
                                        }
                                        else if (tokenlast.Type == JTokenType.Float)
                                        {
                                            return val.Value<double>();
                                        }
                                    }
                                    break;
                                case PropertyType.DateTimeNumber:
                                    if (tokenlast.Type == JTokenType.Integer)
                                    {
                                        // Only an integer token is accepted here, and its value is
                                        // handed to ConvertToDateTime unchanged.
                                        return ConvertToDateTime(val.Value<long>());
                                    }
                                    break;
                                case PropertyType.Array:
                                    if (tokenlast.Type == JTokenType.Array)

                                    {
                                        return tokenlast.Value<JArray>();

                                    }
                                    break;
                                case PropertyType.Object:
                                    if (tokenlast.Type == JTokenType.Object)
                                    {
                                        return tokenlast.Value<JObject>();

                                    }
                                    break;
                            }

                        }
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Parses the whole text as a JSON array of T and throws if the text is not valid JSON.
        /// </summary>
        protected override List<T> GetList<T>(string txt)
        {
            return JsonConvert.DeserializeObject<List<T>>(txt);
        }
    }




}
