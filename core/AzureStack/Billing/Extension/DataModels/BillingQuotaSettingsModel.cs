/*
 * Portal-registered subclass of the BillingQuotaSettings contract that adds no members. Its copy
 * constructor fills it from an existing settings instance through DataMapper.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BillingQuotaSettingsModel),
    "BillingExtension.DataModels", false)]
    public sealed class BillingQuotaSettingsModel : BillingQuotaSettings
    {
        public BillingQuotaSettingsModel() { }
        public BillingQuotaSettingsModel(BillingQuotaSettings billingQuotaSettings)
        {
            DataMapper.Map(billingQuotaSettings, this);
        }
    }
}
