/*
 * Inbound portal model for a billing quota: its numeric id, name, and nested settings, which stay
 * null unless sent.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BillingQuotaInModel),
    "BillingExtension.DataModels")]
    public sealed class BillingQuotaInModel
    {
        public int QuotaId { get; set; }
        public string Name { get; set; }
        public BillingQuotaSettingsModel BillingQuotaSettings { get; set; }
    }
}
