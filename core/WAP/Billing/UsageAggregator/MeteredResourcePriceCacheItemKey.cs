/*
 * Builds the lookup key for cached metered-resource prices from pricing profile, provider, service
 * type, resource name and region. A key built from separate values rewrites a name made of a GUID
 * followed by a second word into a wildcard form. A key built from pricing data keeps the stored
 * name unchanged. Equals and GetHashCode use all five properties, so the key can be used in
 * hash-based collections. The properties are settable, so changing one after the key is stored in
 * such a collection leaves it under its old hash.
 */
using System;
using System.Linq;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Pricing;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class MeteredResourcePriceCacheItemKey
    {
        public int PricingProfileId { get; set; }
        public string ProviderName { get; set; }
        public string ServiceType { get; set; }
        public string MeteredResourceName { get; set; }
        public string Region { get; set; }

        public MeteredResourcePriceCacheItemKey(
            int pricingProfileId,
            string providerName,
            string serviceType,
            string meteredResourceName,
            string region)
        {
            PricingProfileId = pricingProfileId;
            ProviderName = providerName;
            ServiceType = serviceType;
            // Only this constructor maps the name; the constructor taking pricing data copies it
            // as stored.
            MeteredResourceName = GetMappedResourceName(meteredResourceName);
            Region = region;
        }

        private static string GetMappedResourceName(string meteredResourceName)
        {
            // Surrounding spaces are removed first, so " Storage " becomes "Storage" and takes the
            // early return.
            var sanitizedName = meteredResourceName.Trim();
            if (!sanitizedName.Contains(' '))
            {
                return sanitizedName;
            }

            var splittedNames = sanitizedName.SplitX(' ');
            // For example, "{guid} Storage" gives two non-empty parts and a first part that parses
            // as a GUID, so it becomes "*Storage". Three parts, or a first part that is not a
            // GUID, keep the trimmed name.
            if (splittedNames.Count == 2 && !string.IsNullOrEmpty(splittedNames[0]) && !string.IsNullOrEmpty(splittedNames[1]) && IsValidGuid(splittedNames[0]))
            {
                return $"*{splittedNames[1]}";
            }

            return sanitizedName;
        }


        private static bool IsValidGuid(string strGuid)
        {
            return Guid.TryParse(strGuid, out Guid guid);
        }

        public MeteredResourcePriceCacheItemKey(IMeteredResourcePricingData data)
        {
            // Value throws when the pricing data has no profile id.
            PricingProfileId = data.PricingProfileId.Value;
            ProviderName = data.ProviderName;
            ServiceType = data.ServiceType;
            MeteredResourceName = data.MeteredResourceName;
            Region = data.Region;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MeteredResourcePriceCacheItemKey other))
            {
                return false;
            }

            // String == is ordinal and case-sensitive, so "Storage" and "storage" give different
            // keys, and two nulls compare equal.
            return PricingProfileId == other.PricingProfileId &&
                ProviderName == other.ProviderName &&
                ServiceType == other.ServiceType &&
                MeteredResourceName == other.MeteredResourceName &&
                Region == other.Region;
        }

        public override int GetHashCode()
        {
            // A null field adds 0, which keeps equal keys with null fields on equal hashes.
            return PricingProfileId.GetHashCode() +
                (ProviderName != null ? ProviderName.GetHashCode() : 0) +
                (ServiceType != null ? ServiceType.GetHashCode() : 0) +
                (MeteredResourceName != null ? MeteredResourceName.GetHashCode() : 0) +
                (Region != null ? Region.GetHashCode() : 0);
        }
    }
}
