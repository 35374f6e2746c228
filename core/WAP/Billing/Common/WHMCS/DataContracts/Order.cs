/*
 * Declares billing cycle and order status enums and a minimal order record holding its id, its
 * user's id and its status.
 */
namespace SelbeLix.WAP.Billing.Common.WHMCS.DataContracts
{
    public enum BillingCycle
    {
        OneTime,
        Monthly,
        Quarterly,
        Semiannually,
        Annually,
        Biennially,
        Triennially
    }

    public enum OrderStatus
    {
        Pending,
        Active,
        Fraud,
        Cancelled
    }

    public class Order
    {
        public string Id { get; set; }

        public string UserId { get; set; }

        public OrderStatus Status { get; set; }

    }
}
