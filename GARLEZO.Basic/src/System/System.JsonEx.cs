using Newtonsoft.Json;

namespace System
{
    /// <summary>
    /// JSON text to objects with Json.NET's default settings.
    /// </summary>
    public static class JsonEx
    {
        /// <summary>
        /// An object becomes a JObject, an array a JArray, a value its .NET value.
        /// </summary>
        public static object JsonDeserialize(this object @this, string json)
        {
            return JsonConvert.DeserializeObject(json);
        }

        public static T JsonDeserialize<T>(this object @this, string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
