/*
 * Pairs a currency's identifier with its code, both as strings.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS.DataContracts
{
    public class Currency
    {
        public string Id { get; set; }

        public string Code { get; set; }
    }
}
