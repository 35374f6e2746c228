namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// A link to an invoice kept by an external billing provider (WHMCS).
    /// </summary>
    public class TenantExternalInvoiceInfo
    {
        public string ExternalProviderName { get; set; }
        public string InvoiceLink { get; set; }
    }
}
