using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    /// <summary>
    /// One CSP customer with the subscriptions it holds.
    /// </summary>
    public class CspCustomerInformationOut
    {
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public List<CspCustomerSubscriptionsOut> CspCustomerSubscriptionsList { get; set; } = new List<CspCustomerSubscriptionsOut>();
    }
}
