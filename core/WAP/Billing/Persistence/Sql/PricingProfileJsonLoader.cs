/*
 * Reads and writes a PricingProfileJson as a JSON file using Newtonsoft.Json. LoadDefault and the
 * two constants use bare file names, so paths are resolved against the process's current
 * directory.
 */
using System.IO;

using Newtonsoft.Json;

using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public static class PricingProfileJsonLoader
    {
        public const string DefaultPricingProfilePath = "DefaultPricingProfile.json";
        public const string AzureStackPricingProfilePath = "AzureStackPricingProfile.json";

        public static PricingProfileJson LoadDefault()
        {
            return Load(DefaultPricingProfilePath);
        }

        public static PricingProfileJson Load(string fileName)
        {
            // A missing file returns null instead of throwing, so every caller of Load or
            // LoadDefault has to handle a null profile.
            if (!File.Exists(fileName))
            {
                return null;
            }

            using (var reader = new StreamReader(fileName))
            {
                var jsonString = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<PricingProfileJson>(jsonString);
            }
        }

        public static void Save(PricingProfileJson profile, string fileName)
        {
            // This StreamWriter constructor creates the file or overwrites an existing one
            // completely, and the profile is written as indented JSON.
            using (var writer = new StreamWriter(fileName))
            {
                writer.Write(JsonConvert.SerializeObject(profile, Newtonsoft.Json.Formatting.Indented));
            }
        }
    }
}
