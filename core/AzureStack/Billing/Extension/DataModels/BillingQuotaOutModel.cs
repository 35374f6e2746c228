/*
 * Outbound portal model for a billing quota, built either empty or from a BillingQuotaOut
 * contract. The contract constructor maps members with DataMapper, then swaps in fresh settings
 * and copies three fields by hand.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BillingQuotaOutModel),
    "BillingExtension.DataModels")]
    public sealed class BillingQuotaOutModel
    {
        public int QuotaId { get; set; }
        public string Name { get; set; }
        public BillingQuotaSettingsModel BillingQuotaSettings { get; set; }

        public BillingQuotaOutModel()
        {
            BillingQuotaSettings = new BillingQuotaSettingsModel();
        }
        public BillingQuotaOutModel(BillingQuotaOut quota)
        {
            DataMapper.Map(quota, this);
            // Replaces whatever mapping put here, so only the three fields below carry over;
            // quota.BillingQuotaSettings must be non-null.
            BillingQuotaSettings = new BillingQuotaSettingsModel();
            BillingQuotaSettings.PricingProfileId = quota.BillingQuotaSettings.PricingProfileId;
            BillingQuotaSettings.EnableEmailNotification = quota.BillingQuotaSettings.EnableEmailNotification;
            BillingQuotaSettings.IsCspEnabledForTenant = quota.BillingQuotaSettings.IsCspEnabledForTenant;
        }
    }
}
