namespace SelbeLix.AzureStack.Billing.RP.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using SelbeLix.AzureStack.Billing.RP.Contracts;
    using SelbeLix.WAP.Billing.ApiClient;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    internal class WapQuotaHelper
    {
        public static async Task<List<QuotaSetting>> GetWapQuotaSettingsAsync(
            string subscriptionId,
            List<BillingQuotaResource> quotaResources,
            SelbeLixBillingAdminClient adminClient)
        {
            var subscriptionList = quotaResources.Any();
            // The admin default quota is skipped. The first remaining quota decides the plan's
            // quota ID, and any later ones are ignored. When only the default is present, the
            // list is empty, or that quota has no properties, quota ID 1 is used.
            var wapQuota = quotaResources.FirstOrDefault(p => p.QuotaName != "Default_AdminQuota");
            int quotaId = wapQuota == null || wapQuota.Properties == null ? 1 : wapQuota.Properties.QuotaId;
            BillingQuotaSettings settings = await adminClient.GetBillingQuotaSettingsById(quotaId);
            // Both settings are sent as strings. For example, quota 7 with profile 3 gives
            // PricingProfileId="3" and QuotaId="7".
            return new List<QuotaSetting>
                   {
                       new QuotaSetting{Key="PricingProfileId", Value=settings.PricingProfileId.Value.ToString()},
                       new QuotaSetting{Key="QuotaId", Value=quotaId.ToString()}
                   };
        }
    }
}
