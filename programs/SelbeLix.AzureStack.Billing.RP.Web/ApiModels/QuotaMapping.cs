namespace SelbeLix.AzureStack.Billing.RP.Web.ApiModels
{
    using SelbeLix.AzureStack.Billing.RP.Contracts;
    using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Mapping to create a Quota resource definition.
    /// </summary>
    internal static class QuotaMapping
    {
        /// <summary>
        /// Generate the Quota Resource Definition from a string.
        /// </summary>        
        /// <param name="quotaName">Quota name from the RP client.</param>
        /// <param name="subscriptionId">Subscription ID making this request.</param>
        /// <param name="location">The location of the resource.</param>
        /// <param name="pricingProfileId">The pricing profile id to assign to the quota.</param>
        /// <param name="quotaId">The quota id of the quota resource.</param>
        /// <returns>The resource with identity information.</returns>
        public static ResourceDefinition<SubscriptionWideResourceIdentifier> GenerateQuotaResourceDefinition(string quotaName, string subscriptionId, string location, int pricingProfileId, int quotaId)
        {
            // The stored quota name is prefixed with the id, so the resource name becomes location
            // then "{quotaId}-{quotaName}".
            var resource = GenerateQuotaResource(quotaName, location, pricingProfileId, quotaId);

            // Serialize the quota to a JToken and the get the resource type and resource name
            var sqlResource = JToken.Parse(JsonConvert.SerializeObject(resource));
            // The type is quotas nested under locations, which pairs with the two-part resource
            // name below.
            var resourceTypeName = new ResourceTypeName("SelbeLix.Billing.Admin", new[] { "locations", "quotas" });
            var resourceName = new ResourceName(new[] { resource.Location, resource.QuotaName });

            return new ResourceDefinition<SubscriptionWideResourceIdentifier>(
                SubscriptionWideResourceIdentifier.Create(subscriptionId, resourceTypeName, resourceName), sqlResource);
        }

        /// <summary>
        /// Builds the quota resource.
        /// </summary>
        /// <param name="quotaName">The quota name.</param>
        /// <param name="location">The location of the resource.</param>
        /// <param name="pricingProfileId">The pricing profile id to assign to the quota.</param>
        /// <param name="quotaId">The quota id of the quota resource.</param>
        /// <returns>A quota resource.</returns>
        public static BillingQuotaResource GenerateQuotaResource(string quotaName, string location, int pricingProfileId, int quotaId)
        {
            // Generate the quota resource
            var quotaProperties = new BillingQuotaProperties { PricingProfileId = pricingProfileId, QuotaId = quotaId };

            // For example quotaId 7 and quotaName "gold" give QuotaName "7-gold".
            var quotaResource = new BillingQuotaResource
            {
                QuotaName = $"{quotaId}-{quotaName}",
                Location = location,
                Properties = quotaProperties
            };

            return quotaResource;
        }
    }
}
