/*
 * Seeds a starting pricing profile and its metered resources once per database, guarded by a flag
 * stored as an app setting. Seed reads the flag, then, by build configuration, gets or creates a
 * named profile through AddDefaultPricingProfile and imports resources from the JSON file that
 * GetPricingProfileJsonPath locates, via SavePricingProfile. The flag is then written and saved,
 * so later calls return early. Errors are logged rather than thrown.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.IO;
    using System.Linq;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data;

    internal class DefaultPricingProfileSeeder
    {
        public static readonly string LogSourceName = "DBSeeder";

        public void Seed(BillingDbContext context)
        {
            try
            {
                var appSettingGroup = "DbMigration";
                var appSettingKey = "IsDefaultPricingProfilesUpdated_08272018";
                // Flag row recording whether seeding has already run; null before the first
                // completed run.
                var appSetting = context.GetAppSetting(appSettingGroup, appSettingKey);

                if (appSetting != null)
                {
                    // Only a stored value that TryParseBool reads as true skips seeding; any other
                    // value runs it again and then overwrites the row.
                    if (appSetting.Value.TryParseBool(false))
                    {
                        // Default Pricing Profiles already updated
                        return;
                    }
                }

                // IsWap and IsHybr builds share the default profile and file; a build matching
                // none of the three checks seeds nothing but still sets the flag below.
                if (BillingBuildConfigurationHelper.IsWap() || BillingBuildConfigurationHelper.IsHybr())
                {
                    InternalSeedDefaultProfile(context);
                }
                else if (BillingBuildConfigurationHelper.IsMas())
                {
                    InternalSeedAzureStackProfile(context);
                }

                // A missing JSON file or a failed import is logged inside the helpers without
                // throwing, so the flag is still written and seeding is not retried.
                if (appSetting == null)
                {
                    context.AddAppSetting(new AppSettingData()
                    {
                        Group = appSettingGroup,
                        Key = appSettingKey,
                        Value = true.ToString(),
                        UpdatedByUser = "System"
                    });
                }
                else
                {
                    appSetting.Value = true.ToString();
                }

                // Saves the flag; if anything above throws, this is skipped and the flag stays
                // unset, so the next call tries again.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception while seeding Pricing Profile from JSON.\nException:\n{0}", ex.ToString());
            }
        }

        private void InternalSeedDefaultProfile(BillingDbContext context)
        {
            // The profile row is created before the file check, so it exists even when no
            // resources get imported.
            var pricingProfile = AddDefaultPricingProfile(context, "default");
            var pricingProfilePath = GetPricingProfileJsonPath(AppDomain.CurrentDomain.BaseDirectory);

            if (!File.Exists(pricingProfilePath))
            {
                Log.WriteError(LogSourceName, "'DefaultPricingProfile.json' file not found to import");
                return;
            }
            SavePricingProfile(context, pricingProfile, pricingProfilePath);
        }

        private void InternalSeedAzureStackProfile(BillingDbContext context)
        {
            var pricingProfile = AddDefaultPricingProfile(context, "Azure-Stack-Base");
            var pricingProfilePath = GetPricingProfileJsonPath(AppDomain.CurrentDomain.BaseDirectory, "AzureStackPricingProfile.json");

            if (!File.Exists(pricingProfilePath))
            {
                Log.WriteError(LogSourceName, "'AzureStackPricingProfile.json' file not found to import");
                return;
            }
            SavePricingProfile(context, pricingProfile, pricingProfilePath);
        }

        private static void SavePricingProfile(BillingDbContext context, PricingProfileData profileData, string profilePath)
        {
            // A null result means the file had no usable contents; the profile is kept with no
            // resources.
            var json = PricingProfileJsonLoader.Load(profilePath);
            if (json == null)
            {
                Log.WriteError(LogSourceName, "Pricing Profile (" + profileData.ProfileName + ") JSON file does not have valid contents to import");
                return;
            }

            try
            {
                var meteredResources = json.Resources;
                // Resources are attached by the profile's Id, taken from the entity returned by
                // AddDefaultPricingProfile.
                context.ImportMeteredResources(profileData.Id, meteredResources);
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteError(LogSourceName, "Exception when saving the imported Default Pricing Profile's Metered Resources from JSON.\nException:\n{0}", ex);
            }
        }

        /// <summary>
        /// Used to find the Json file that contains the list of MRPs - only for default Pricing Profile for WAP/Hybrid/MAS.
        /// </summary>
        private static string GetPricingProfileJsonPath(string baseDirectory, string defaultPricingProfilePath = "DefaultPricingProfile.json")
        {
            // Tries the bin subfolder first, then the base directory; the fallback path is
            // returned even if it does not exist, so callers check File.Exists themselves.
            var pricingProfilePath = Path.Combine(baseDirectory, "bin", defaultPricingProfilePath);

            if (!File.Exists(pricingProfilePath))
            {
                pricingProfilePath = Path.Combine(baseDirectory, defaultPricingProfilePath);
            }

            return pricingProfilePath;
        }

        public PricingProfileData AddDefaultPricingProfile(BillingDbContext context, string profileName = "default")
        {
            // SingleOrDefault throws if more than one profile has this name; an existing profile
            // is returned as is, without resetting its fields.
            var profileData = context.PricingProfiles.SingleOrDefault(p => p.ProfileName == profileName);
            if (profileData != null)
            {
                return profileData;
            }

            // New profiles start with no fees, markup or promotion, in USD, billed monthly.
            profileData = new PricingProfileData()
            {
                ProfileName = profileName,
                CurrencySymbol = "$",
                ISOCurrencySymbol = "USD",
                IsShowOnlyTerms = false,
                MonthlyFee = 0m,
                OneTimeFee = 0m,
                Region = "default",
                PromotionType = PromotionTypeEnum.Undefined,
                PromoCredit = 0m,
                PromoPeriod = 0.0,
                MarkupPercent = 0.0m,
                MinimumCommitmentDuration = 0,
                PaymentFrequency = PaymentFrequencies.Monthly,
                Terms = " Additional Usage charges billed monthly.",
                PricingProfileType = PricingProfileTypeEnum.ScalableCloud,
            };

            profileData = context.PricingProfiles.Add(profileData);

            try
            {
                // A failed save is only logged as a warning and the added entity is still returned
                // to the caller.
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.WriteWarning(LogSourceName, "SeedAndMigrateData.AddDefaultPricingProfile: {0}", ex);
            }

            return profileData;
        }
    }
}
