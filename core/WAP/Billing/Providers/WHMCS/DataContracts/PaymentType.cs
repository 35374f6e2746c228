/*
 * Lists a product's payment types: free, one-time or recurring.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    public enum PaymentType
    {
        Free,
        OneTime,
        Recurring
    }
}
