/*
 * Pairs a payment module's identifier with the name shown for it.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS.DataContracts
{
    public class PaymentMethod
    {
        public string Module { get; set; }

        public string DisplayName { get; set; }

    }
}
