/*
 * Maps the billing API's billing quotas onto ARM quota resources and back. Every call fetches the
 * whole quota list from a new admin client and searches it in memory, by name through IsNamed or
 * by quota id. CreateOrUpdateQuotaAsync creates or changes a quota and then reads it back through
 * SelectQuotaAsync, so its result shows what the API stored. The other Billing*Async methods hand
 * back the API's status or models without checking them.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Microsoft.Azure.ResourceProvider.Common.Exceptions;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using SelbeLix.AzureStack.Billing.RP.Contracts;
    using SelbeLix.AzureStack.Billing.RP.Web.ApiModels;
    using SelbeLix.AzureStack.Billing.Resources.Service;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    /// <summary>
    /// Quotas of the billing resource provider. Each ARM quota is a billing quota of the billing API
    /// (its pricing profile and quota id in the quota's properties).
    /// </summary>
    internal class QuotaProvider
    {
        public async Task<CreatedOrUpdatedEntity<ResourceDefinition<SubscriptionWideResourceIdentifier>>> CreateOrUpdateQuotaAsync(
            string subscriptionId, string locationName, string quotaName, ResourceDefinition<SubscriptionWideResourceIdentifier> quota)
        {
            // A missing quota, missing properties, or properties that convert to null all end in a
            // 400 before the API is called.
            var properties = quota?.Properties?.FromJToken<BillingQuotaProperties>();
            if (properties == null)
            {
                throw new ResourceProviderException(string.Format(CultureInfo.CurrentCulture, ErrorMessages.InvalidQuota, subscriptionId), "40645", HttpStatusCode.BadRequest);
            }

            var adminClient = MainRpClientFactory.GetAdminClient();
            // If several quotas match the name, the first in the API's list is used.
            var existing = (await adminClient.GetBillingQuotaList().ConfigureAwait(false)).FirstOrDefault(q => IsNamed(q, quotaName));
            // An existing quota keeps all its settings and only its pricing profile is replaced; a
            // new quota starts from default settings plus that profile.
            var settings = existing?.BillingQuotaSettings ?? new BillingQuotaSettings();
            settings.PricingProfileId = properties.PricingProfileId;
            // The update keeps the stored quota id and name, so a quota found as "7-Gold" is
            // updated under its stored name "Gold" rather than renamed.
            var status = existing == null
                ? await adminClient.AddBillingQuota(quotaName, settings).ConfigureAwait(false)
                : await adminClient.UpdateBillingQuota(new BillingQuotaIn { QuotaId = existing.QuotaId, Name = existing.Name, BillingQuotaSettings = settings }).ConfigureAwait(false);
            // Any status other than Success is reported as the same 400 used for an invalid body.
            if (status != QuotaProcessingStatusEnum.Success)
            {
                throw new ResourceProviderException(string.Format(CultureInfo.CurrentCulture, ErrorMessages.InvalidQuota, subscriptionId), "40645", HttpStatusCode.BadRequest);
            }

            // IsCreated is true only when no quota matched before the call. Value comes from a
            // second read of the list, so if the quota cannot then be found under quotaName,
            // SelectQuotaAsync throws a 404 even though the API reported Success.
            return new CreatedOrUpdatedEntity<ResourceDefinition<SubscriptionWideResourceIdentifier>>
            {
                IsCreated = existing == null,
                Value = await SelectQuotaAsync(subscriptionId, locationName, quotaName).ConfigureAwait(false)
            };
        }

        public async Task<ResourceDefinition<SubscriptionWideResourceIdentifier>> SelectQuotaAsync(string subscriptionId, string locationName, string quotaName)
        {
            var quota = (await MainRpClientFactory.GetAdminClient().GetBillingQuotaList().ConfigureAwait(false)).FirstOrDefault(q => IsNamed(q, quotaName));
            if (quota == null)
            {
                // Absence is a 404 with the code "Not Found", unlike the 400s on the create path.
                throw new ResourceProviderException(string.Format(CultureInfo.CurrentCulture, "Quota '{0}' was not found.", quotaName), "Not Found", HttpStatusCode.NotFound);
            }

            return ToResourceDefinition(subscriptionId, locationName, quota);
        }

        public async Task<IList<ResourceDefinition<SubscriptionWideResourceIdentifier>>> ListQuotasAsync(string subscriptionId, string locationName)
        {
            var quotas = await MainRpClientFactory.GetAdminClient().GetBillingQuotaList().ConfigureAwait(false);
            // Unlike ListBillingQuotasAsync, quotas with no settings are kept here and shown with
            // pricing profile 0.
            return quotas.Select(q => ToResourceDefinition(subscriptionId, locationName, q)).ToList();
        }

        public async Task<List<BillingQuotaOutModel>> ListBillingQuotasAsync(string subscriptionId, string locationName)
        {
            var quotas = await MainRpClientFactory.GetAdminClient().GetBillingQuotaList().ConfigureAwait(false);
            // Quotas without settings are dropped, which also makes them invisible to
            // GetBillingQuotaByIdAsync.
            return quotas.Where(q => q.BillingQuotaSettings != null).Select(q => new BillingQuotaOutModel(q)).ToList();
        }

        public async Task<BillingQuotaOutModel> GetBillingQuotaByIdAsync(string subscriptionId, string locationName, int quotaId)
        {
            // Returns null when no quota with settings has that id, rather than throwing as
            // SelectQuotaAsync does.
            return (await ListBillingQuotasAsync(subscriptionId, locationName).ConfigureAwait(false)).FirstOrDefault(q => q.QuotaId == quotaId);
        }

        public Task<QuotaProcessingStatusEnum> AddBillingQuotaAsync(string subscriptionId, string locationName, string name, BillingQuotaSettings billingQuotaSettings)
        {
            // The status is returned unchecked; the caller must test for Success itself, as must
            // callers of the clone, update and delete methods below.
            return MainRpClientFactory.GetAdminClient().AddBillingQuota(name, billingQuotaSettings);
        }

        public Task<QuotaProcessingStatusEnum> CloneBillingQuotaAsync(string subscriptionId, string locationName, int quotaId, string name)
        {
            return MainRpClientFactory.GetAdminClient().CloneBillingQuota(quotaId, name);
        }

        public Task<QuotaProcessingStatusEnum> UpdateBillingQuotaAsync(string subscriptionId, string locationName, BillingQuotaIn quotaIn)
        {
            return MainRpClientFactory.GetAdminClient().UpdateBillingQuota(quotaIn);
        }

        public Task<QuotaProcessingStatusEnum> DeleteBillingQuotaAsync(string subscriptionId, string locationName, int quotaId)
        {
            return MainRpClientFactory.GetAdminClient().DeleteBillingQuota(quotaId);
        }

        /// <summary>
        /// A quota is named as in the billing API or as its resource ("{quotaId}-{name}").
        /// </summary>
        private static bool IsNamed(BillingQuotaOut quota, string quotaName)
        {
            // For quota id 7 named Gold, both "Gold" and "7-Gold" match; "7-gold" does not,
            // because both comparisons are case-sensitive.
            return quota.Name == quotaName || quota.QuotaId + "-" + quota.Name == quotaName;
        }

        private static ResourceDefinition<SubscriptionWideResourceIdentifier> ToResourceDefinition(string subscriptionId, string locationName, BillingQuotaOut quota)
        {
            // A quota with no settings is given pricing profile 0.
            return QuotaMapping.GenerateQuotaResourceDefinition(quota.Name, subscriptionId, locationName,
                quota.BillingQuotaSettings?.PricingProfileId ?? 0, quota.QuotaId);
        }
    }
}
