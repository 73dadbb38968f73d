/*
 * Thin wrappers over Newtonsoft.Json with default settings, turning an object into JSON text and
 * back.
 */
using Newtonsoft.Json;

namespace Plugin.Sdk.Extensions
{
    public static class JsonExtensions
    {
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value);

        public static T GetObjectFromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
