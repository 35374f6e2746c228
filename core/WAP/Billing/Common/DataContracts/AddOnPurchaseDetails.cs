/*
 * Data shapes for add-on purchases: a subscription's add-on request counts, grouped by plan and
 * status, extended with the pricing, limits and display details of one add-on.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// Inherits SubscriptionId and the nested status counts, so one object carries both the
    /// add-on's terms and the subscription's current requests.
    /// </summary>
    public class AddOnPurchaseDetails : SubscriptionAddOnsRequestStatus
    {
        public string AddOnId { get; set; }
        public decimal? MonthlyPrice { get; set; }
        public int PricingProfileId { get; set; }
        public int PurchasedAddOnCount { get; set; }
        public int PurchaseLimitAtAnInstance { get; set; }
        public string CurrencySymbol { get; set; }
        public int MaxOccurrencesPerPlan { get; set; }
        public string PlanName { get; set; }
        public string DisplayName { get; set; }
        public int PurchaseLimit { get; set; }
        
    }

    public class SubscriptionAddOnsRequestStatus
    {
        public string SubscriptionId { get; set; }
        public Dictionary<string /*addonplan*/, Dictionary<string/*request status(created, pendingapproval, activating, activationfailed, deleting, deletionfailed)*/, int /*number of addons*/>> AddOnRequestStatus { get; set; }

    }
}
