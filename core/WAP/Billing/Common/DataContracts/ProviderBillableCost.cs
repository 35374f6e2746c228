/*
 * A provider's name paired with its billable cost.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ProviderBillableCost
    {
        public string ProviderName { get; set; }
        public decimal BillableCost { get; set; }
    }
}
