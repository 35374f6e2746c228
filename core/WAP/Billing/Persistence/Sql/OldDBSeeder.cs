using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    /// <summary>
    /// Seeds default metered prices. Each entry is written only when a lookup finds no row with the
    /// same service type, provider, meter name and region.
    /// </summary>
    [System.Obsolete]
    internal class OldDBSeeder
    {
        private readonly BillingDbContext context;

        private PricingProfileData _defaultPricingProfile;

        public OldDBSeeder(BillingDbContext context)
        {
            this.context = context;
        }

        private void AddWebsitePricing()
        {
            Dictionary<string, string> filterProperties = new Dictionary<string, string>();
            filterProperties.Clear();
            filterProperties.Add("ComputeMode", "Shared");
            filterProperties.Add("SiteMode", "Basic");
            AddIfNotExists(filterProperties, "SHARED WEBSITES HOURS - WEBSITES");

            filterProperties.Clear();
            filterProperties.Add("ComputeMode", "Free");
            filterProperties.Add("SiteMode", "Limited");
            AddIfNotExists(filterProperties, "LIMITED WEBSITES HOURS - WEBSITES");

            filterProperties.Clear();
            filterProperties.Add("ComputeMode", "Reserved");
            filterProperties.Add("SiteMode", "Basic");
            AddIfNotExists(filterProperties, "RESERVED BASIC WEBSITES HOURS - WEBSITES");

            filterProperties.Clear();
            filterProperties.Add("ComputeMode", "Reserved");
            // A null SiteMode makes this filter set differ from the Reserved/Basic one above, so
            // the two tiers get separate rows.
            filterProperties.Add("SiteMode", null);
            AddIfNotExists(filterProperties, "RESERVED WEBSITES HOURS - WEBSITES");

            // AddIfNotExists only stages entries in the context, so this one call commits all four
            // website tiers together.
            context.SaveChanges();
        }

        /// <summary>
        /// Matches on the fixed website service, provider, meter and region plus the serialized
        /// filter JSON, so each filter combination gets at most one row. It stages the entry
        /// without saving, and the caller must call SaveChanges.
        /// </summary>
        private void AddIfNotExists(Dictionary<string, string> filterProperties, string displayName)
        {
            MeteredResourcePricingData sharedBasicPricing = GetWebsitePricing(displayName);
            sharedBasicPricing.FilterProperties = filterProperties;
            // FilterPropertiesJson is read after FilterProperties is set, so the lookup compares
            // against the filters just assigned.
            if (context.MeteredResourcePricing.FirstOrDefault(m => m.ServiceType == "Website"
                                                                   && m.ProviderName == "webspaces"
                                                                   && m.MeteredResourceName == "NumberOfWorkers"
                                                                   && m.Region == "default"
                                                                   && m.FilterPropertiesJson ==
                                                                   sharedBasicPricing.FilterPropertiesJson) == null)
            {
                context.MeteredResourcePricing.Add(sharedBasicPricing);
            }
        }

        /// <summary>
        /// Builds an unsaved entry with empty filters. The caller must set FilterProperties before
        /// the existence check.
        /// </summary>
        private MeteredResourcePricingData GetWebsitePricing(string displayName)
        {
            // Default Pricing for webspaces NumberOfWorkers metered resources.
            MeteredResourcePricingData newEntry = new MeteredResourcePricingData()
                                                      {PricingProfileId = _defaultPricingProfile.Id};
            // The SqlDateTime bounds are the widest range a SQL Server datetime column holds, so
            // the price stays in effect for any usage date and the values never fall outside the
            // column's range.
            newEntry.EffectiveStartDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            newEntry.EffectiveEndDate = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
            newEntry.MeteredResourceName = "NumberOfWorkers";
            // Website worker hours are seeded at a zero monthly price.
            newEntry.MonthlyUnitPrice = decimal.Zero;
            newEntry.ProviderName = "webspaces";
            newEntry.Region = "default";
            newEntry.ServiceType = "Website";
            newEntry.MeteredResourceDisplayName = displayName;
            newEntry.UnitDisplayName = "Hours";
            newEntry.UnitMultiplier = 1.0;
            newEntry.FilterProperties = new Dictionary<string, string>();
            return newEntry;
        }

        private void AddSQLDBPricing()
        {
            // The lookup ignores filter properties, so at most one entry is seeded per service
            // type, provider, meter name and region.
            MeteredResourcePricingData sqlDBpricing =
               context.MeteredResourcePricing.FirstOrDefault(m => m.ServiceType == "Default"
                                                                  && m.ProviderName == "sqlservers"
                                                                  && m.MeteredResourceName == "DatabaseCount"
                                                                  && m.Region == "default");
            if (sqlDBpricing == null)
            {
                // Default Pricing for SQLServers metered resources.
                sqlDBpricing = new MeteredResourcePricingData()
                                   {PricingProfileId = _defaultPricingProfile.Id};
                sqlDBpricing.EffectiveStartDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                sqlDBpricing.EffectiveEndDate = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
                sqlDBpricing.MeteredResourceName = "ComputeUnits";
                sqlDBpricing.MeteredResourceDisplayName = "DATABASE UNITS - WEB EDITION";
                sqlDBpricing.MonthlyUnitPrice = 15;
                sqlDBpricing.ProviderName = "sqlservers";
                sqlDBpricing.Region = "default";
                sqlDBpricing.ServiceType = "Default";
                sqlDBpricing.UnitDisplayName = "DB Units";
                sqlDBpricing.UnitMultiplier = 1.0;
                sqlDBpricing.FilterProperties = new Dictionary<string, string>();
                sqlDBpricing.FilterProperties.Add("VMName", "*");
                // DbSet.Add returns the same entity that was passed in, now tracked by the
                // context.
                sqlDBpricing = context.MeteredResourcePricing.Add(sqlDBpricing);
                // Saves right away, so the entry is stored even if a later seeding step fails.
                context.SaveChanges();
            }
        }

        private void AddVConnectPricing()
        {
            // The lookup ignores filter properties, so the "*" VMName entry is added only when no
            // pricing exists for this provider, meter and region.
            MeteredResourcePricingData vconnectPricing =
                context.MeteredResourcePricing.FirstOrDefault(m => m.ServiceType == "VirtualMachine"
                                                                   && m.ProviderName == "selbelix-vconnect"
                                                                   && m.MeteredResourceName == "ComputeUnits"
                                                                   && m.Region == "default");
            if (vconnectPricing != null)
            {
                // Do not add if a pricing already exists for this service type and meter name.
                return;
            }

            vconnectPricing = new MeteredResourcePricingData()
                                  {PricingProfileId = _defaultPricingProfile.Id};
            vconnectPricing.EffectiveStartDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            vconnectPricing.EffectiveEndDate = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
            vconnectPricing.MeteredResourceName = "ComputeUnits";
            vconnectPricing.MonthlyUnitPrice = 15;
            vconnectPricing.ProviderName = "selbelix-vconnect";
            vconnectPricing.Region = "default";
            vconnectPricing.ServiceType = "VirtualMachine";
            vconnectPricing.MeteredResourceDisplayName = "Compute Hours";
            vconnectPricing.UnitDisplayName = "Hours";
            vconnectPricing.UnitMultiplier = 1.0;
            vconnectPricing.FilterProperties = new Dictionary<string, string>();
            vconnectPricing.FilterProperties.Add("VMName", "*");
            vconnectPricing = context.MeteredResourcePricing.Add(vconnectPricing);
            // Saves right away. The existence check at the top only sees rows that are already in
            // the database.
            context.SaveChanges();
        }
    }
}
