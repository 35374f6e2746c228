/*
 * Extension methods that turn JSON text into objects and objects into indented JSON, skipping
 * members that hold default values and never reading or writing type names. Only reading plugs in
 * JsonKnownTypeConverter, so a ResourceDefProperties inside the target is rebuilt from its known
 * property types, while writing uses Json.NET's own handling.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public static class CustomJsonSerializer
    {
        public static T DeserializeJson<T>(this string json)
        {
            // A null or empty string returns default(T), which is null for reference types,
            // without calling Json.NET.
            if (string.IsNullOrEmpty(json))
                return default(T);

            string jsonVal = json;

            var settings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None,
                Converters = new List<JsonConverter> { new JsonKnownTypeConverter() }
            };

            var resourceTemplate = JsonConvert.DeserializeObject<T>(
                jsonVal, settings);

            return resourceTemplate;
        }

        public static string SerializeJson(this object objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize, Formatting.Indented,
                new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    TypeNameHandling = TypeNameHandling.None
                }
                );
        }
    }
}
