/*
 * A read-only Json.NET converter that rebuilds a ResourceDefProperties from a JSON object. For
 * each type that ResourceDefProperties.GetKnownTypes lists, it looks for a member named after that
 * type in camel case. When the member is there, it creates the type with its parameterless
 * constructor, fills it from the member and adds it under that name. Writing throws
 * NotSupportedException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class JsonKnownTypeConverter : JsonConverter
    {
        protected object Create(Type objectType)
        {
            return Activator.CreateInstance(objectType);
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(ResourceDefProperties));

        }

        private static string GetCamalCase(string name)
        {
            return System.Xml.Serialization.CodeIdentifier.MakeCamel(name);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var props = new ResourceDefProperties();

            var jObject = JObject.Load(reader);

            foreach (var knownTypeVal in ResourceDefProperties.GetKnownTypes())
            {
                var propName = GetCamalCase(knownTypeVal.Name);

                // Members whose names match no known type are never read, and a known type with no
                // member is skipped.
                var propToken = jObject[propName];

                if (propToken == null)
                    continue;

                var target = Create(knownTypeVal);
                serializer.Populate(propToken.CreateReader(), target);

                // The cast throws if a known type does not implement IResourceDefProperty.
                props.Add(propName, (IResourceDefProperty) target);
            }

            return props;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("Writing is not supported by this converter.");

        }
    }
}
