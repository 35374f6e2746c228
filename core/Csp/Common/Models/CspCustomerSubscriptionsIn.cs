/*
 * Input for one customer offer subscription: the customer and offer subscription ids, the friendly
 * name, the seat quantity and the status, followed by offer, billing and date fields.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerSubscriptionsIn
    {
        public string CustomerId { get; set; }
        public string OfferSubscriptionId { get; set; }
        public string FriendlyName { get; set; }
        public int Quantity { get; set; }
        public string Status { get; set; }
        // The license-log sync (GeneralTasksProcessor) copies these from the customer's subscriptions.
        public string CustomerName { get; set; }
        public string OfferId { get; set; }
        public string OfferName { get; set; }
        public string UnitType { get; set; }
        public string BillingType { get; set; }
        public string PartnerId { get; set; }
        /// <summary>
        /// These DateTime fields are not nullable, so any date left unset holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime CommitmentEndDate { get; set; }
        public DateTime EffectiveStartDate { get; set; }
    }
}
