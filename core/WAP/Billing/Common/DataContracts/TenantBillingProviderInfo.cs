namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// The external billing provider (WHMCS) a tenant pays through, and its payment portal link.
    /// </summary>
    public class TenantBillingProviderInfo
    {
        public string ExternalProviderName { get; set; }
        public string PaymentPortalUrl { get; set; }
    }
}
