/*
 * Carries subscription and offer identifiers, a description and a decimal amount for an approval
 * request.
 */
namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class TrisulRequestApprovalInfoOut
    {
        public string SubscriptionId { get; set; }
        public string OfferId { get; set; }
        public string OfferName { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }
}
