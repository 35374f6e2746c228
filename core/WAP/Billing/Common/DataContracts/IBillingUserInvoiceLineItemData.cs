/*
 * Line item with the same fields as the invoice line item, but tied to a user invoice through the
 * nullable UserInvoiceId.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public interface IBillingUserInvoiceLineItemData
    {
        Int64 Id { get; set; }

        Int64? UserInvoiceId { get; set; }

        String Description { get; set; }

        Decimal Quantity { get; set; }

        String Units { get; set; }

        Decimal UnitPrice { get; set; }

        Decimal Amount { get; set; }

        String ServiceType { get; set; }

        String Provider { get; set; }

        //Any detail on this resource

        Int64? MeteredResourcePricingDataId { get; set; }

        /// <summary>
        /// StartTime and EndTime are nullable, so a line item need not carry a time span.
        /// </summary>
        DateTime? StartTime { get; set; }

        DateTime? EndTime { get; set; }
    }
}
