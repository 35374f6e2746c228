/*
 * Invoice line item shape holding quantity, units, unit price, amount, service type, provider, an
 * optional metered pricing id and an optional time span.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// Ways two time ranges can meet; None is -1, so the default value 0 is EndsInRange, not None.
    /// </summary>
    public enum DateTimeRangeIntersectionType
    {
        None=-1,

        EndsInRange,
        StartsInRange,
        RangesEqauled,
        ContainedInRange,
        ContainsRange,
    }

    public interface IBillingInvoiceLineItemData
    {
        Int64 Id { get; set; }

        Int64? InvoiceId { get; set; }

        String Description { get; set; }

        Decimal Quantity { get; set; }

        String Units { get; set; }

        Decimal UnitPrice { get; set; }

        Decimal Amount { get; set; }

        String ServiceType { get; set; }

        String Provider { get; set; }

        //Any detail on this resource

        Int64? MeteredResourcePricingDataId { get; set; }

        DateTime? StartTime { get; set; }

        DateTime? EndTime { get; set; }
    }
}
