/*
 * Serializes any object to JSON and parses JSON into T with Newtonsoft.Json, using
 * JsonSettings.Default when no settings are passed. The flag overload builds adjusted settings
 * through the JsonSettings helpers, each of which returns a new settings object instead of
 * changing the properties of the one passed in.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.Plugins.Common.Json
{
    public static class JsonExtensions
    {
        /// <summary>
        /// This is the same instance as JsonSettings.Default, captured when the class initializes,
        /// so changes made to that object show up here too.
        /// </summary>
        private static JsonSerializerSettings defaultSettings = JsonSettings.Default;

        public static string ToJson(this object obj, JsonSerializerSettings serializeSettings = null)
        {
            if (serializeSettings is null)
            {
                serializeSettings = defaultSettings;
            }
            return JsonConvert.SerializeObject(obj, serializeSettings);
        }

        public static string ToJson(this object obj, bool enumAsString, bool indented, JsonSerializerSettings serializeSettings = null)
        {
            if (serializeSettings is null)
            {
                serializeSettings = defaultSettings;
            }
            // The enum converter is applied before indentation. With both flags set, the result is
            // a copy of a copy that carries the converter and Indented formatting.
            if (enumAsString)
            {
                serializeSettings = JsonSettings.WithEnumAsString(serializeSettings);
            }
            if (indented)
            {
                serializeSettings = JsonSettings.WithFormatting(serializeSettings, Formatting.Indented);
            }
            return JsonConvert.SerializeObject(obj, serializeSettings);
        }

        public static T FromJson<T>(this string json,
            JsonSerializerSettings serializerSettings = null)
        {
            if (serializerSettings is null)
            {
                serializerSettings = defaultSettings;
            }
            return JsonConvert.DeserializeObject<T>(json, serializerSettings);
        }
    }
}
