/*
 * Converts wizard definitions between GenericWizard objects and the JSON strings stored on
 * SettingsUpdateOut and SettingsGroupOut. Serialization writes $type names for objects, and before
 * deserializing, EnsureWizardTypes scans the JSON and rejects any type name outside the assembly
 * that defines GenericWizard. Both getters run that scan first and return null when the stored
 * JSON is null.
 */
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;
using Newtonsoft.Json;
using System;
using System.IO;
namespace SelbeLix.Billing.WAP.Services
{
    public static class SettingsUpdateOutExtensions
    {
        /// <summary>
        /// TypeNameHandling.Objects makes the serializer both write $type names and use them when
        /// reading, so the same settings are passed on both sides.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSetting = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects
        };

        private static void EnsureWizardTypes(string json)
        {
            string wizardAssembly = typeof(GenericWizard).Assembly.GetName().Name;
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "$type")
                    {
                        reader.Read();
                        var typeName = reader.Value as string;
                        // Names containing '[' (generic or array types) and names with no assembly
                        // part get -1, which leaves assembly null so the check below throws.
                        int comma = typeName == null || typeName.IndexOf('[') >= 0 ? -1 : typeName.IndexOf(',');
                        string assembly = comma < 0 ? null : typeName.Substring(comma + 1).Split(',')[0].Trim();
                        if (!string.Equals(assembly, wizardAssembly, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new JsonSerializationException("Type '" + typeName + "' is not allowed in a wizard definition.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the wizard object from the json property
        /// </summary>
        public static GenericWizard GetWizard(this SettingsUpdateOut settings)
        {
            var json = settings.WizardJson;
            if (json != null)
            {
                EnsureWizardTypes(json);
                return JsonConvert.DeserializeObject<GenericWizard>(json, JsonSetting);
            }
            return null;
        }

        /// <summary>
        /// Set the json property of a setting data with wizard object
        /// </summary>
        public static void SetWizard(this SettingsUpdateOut settings, GenericWizard value)
        {
            settings.WizardJson = value == null ? null : JsonConvert.SerializeObject(value, JsonSetting);
        }

        public static GenericWizard GetUIDefinition(this SettingsGroupOut value)
        {
            var json = value.UIDefinitionJson;
            if (json != null)
            {
                EnsureWizardTypes(json);
                return JsonConvert.DeserializeObject<GenericWizard>(json, JsonSetting);
            }

            return null;
        }
        public static void SetUIDefinition(this SettingsGroupOut settings, GenericWizard value)
        {
            // Unlike SetWizard, a null value is stored as the JSON text "null", which
            // GetUIDefinition passes through the scan and reads back as null.
            settings.UIDefinitionJson = JsonConvert.SerializeObject(value, JsonSetting);
        }
    }
}
