// Stand-in for the SolmeTix core (not published): JSON serialization, handed on to System.Text.Json.
using System;
using System.Text.Json;

namespace SolmeTix.Serialization
{
    public static class SolmeTixJson
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
        };

        // Written with the value's runtime type, so derived members are kept.
        public static string Serialize(object value) =>
            JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);

        public static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        public static object Deserialize(string json, Type type) => JsonSerializer.Deserialize(json, type, Options);
    }
}
