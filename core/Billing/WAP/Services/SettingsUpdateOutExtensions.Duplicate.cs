/*
 * Converts wizard and UI-definition objects to and from the JSON strings stored on settings
 * contracts, all through one shared Newtonsoft serializer configuration. Both getters return null
 * when the stored JSON is null.
 */
namespace SelbeLix.Billing.WAP.Services
{
    using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
    using SelbeLix.WAP.Billing.Common.Settings;
    using Newtonsoft.Json;

    public static class SettingsUpdateOutExtensions
    {
        /// <summary>
        /// TypeNameHandling.Objects writes a $type field for each object and reads it back, so
        /// nested objects return as the concrete types they were saved as. Reading and writing must
        /// use this same setting.
        /// </summary>
        private readonly static JsonSerializerSettings JsonSetting = 
            new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        public static GenericWizard GetWizard(this SettingsUpdateOut settings)
        {
            if (settings.WizardJson != null)
            {
                return JsonConvert.DeserializeObject<GenericWizard>(settings.WizardJson, JsonSetting);
            }

            return null;
        }

        public static void SetWizard(this SettingsUpdateOut settings, GenericWizard value)
        {
            // A null wizard clears the stored JSON instead of writing the text "null".
            settings.WizardJson = value == null ? null : JsonConvert.SerializeObject(value, JsonSetting);
        }

        public static GenericWizard GetUIDefinition(this SettingsGroupOut value)
        {
            if (value.UIDefinitionJson != null)
            {
                return JsonConvert.DeserializeObject<GenericWizard>(value.UIDefinitionJson, JsonSetting);
            }

            return null;
        }

        public static void SetUIDefinition(this SettingsGroupOut settings, GenericWizard value)
        {
            settings.UIDefinitionJson = JsonConvert.SerializeObject(value, JsonSetting);
        }
    }
}
