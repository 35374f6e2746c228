namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// The external billing provider that serves a subscription's admin (for example WHMCS) and
    /// the address of its payment portal for that admin.
    /// </summary>
    public class TenantBillingProviderInfo
    {
        public string ExternalProviderName { get; set; }

        public string PaymentPortalUrl { get; set; }
    }
}
