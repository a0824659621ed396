/*
 * Holds shared Newtonsoft.Json defaults and chainable helpers for adjusting them. Default ignores
 * reference loops instead of throwing, omits null-valued members and writes compact output. Each
 * With method builds a new JsonSerializerSettings through the copy constructor and sets one thing
 * on the copy, so calls chain, e.g.
 * Default.WithEnumAsString().WithFormatting(Formatting.Indented).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Resto.Front.Api.Plugins.Common.Json
{
    public static class JsonSettings
    {
        public static readonly JsonSerializerSettings Default = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None,
        };

        /// <summary>
        /// Only Formatting is set on the copy, and the passed settings object keeps its own value.
        /// </summary>
        public static JsonSerializerSettings WithFormatting(this JsonSerializerSettings settings, Formatting formatting)
        {
            return new JsonSerializerSettings(settings)
            {
                Formatting = formatting
            };
        }

        public static JsonSerializerSettings WithReferenceLoopHandling(this JsonSerializerSettings settings, ReferenceLoopHandling referenceLoopHandling)
        {
            return new JsonSerializerSettings(settings)
            {
                ReferenceLoopHandling = referenceLoopHandling
            };
        }

        public static JsonSerializerSettings WithNullValueHandling(this JsonSerializerSettings settings, NullValueHandling nullValueHandling)
        {
            return new JsonSerializerSettings(settings)
            {
                NullValueHandling = nullValueHandling
            };
        }

        /// <summary>
        /// Adds the converter through a collection initializer on the copy's Converters list.
        /// Calling it twice with the same converter type adds that type twice.
        /// </summary>
        public static JsonSerializerSettings WithConverter(this JsonSerializerSettings settings, JsonConverter converter)
        {
            return new JsonSerializerSettings(settings)
            {
                Converters = { converter }
            };
        }

        /// <summary>
        /// Creates a new StringEnumConverter on each call, so enums are written as their names
        /// instead of numbers.
        /// </summary>
        public static JsonSerializerSettings WithEnumAsString(this JsonSerializerSettings settings)
        {
            return settings.WithConverter(new StringEnumConverter());
        }
    }
}
