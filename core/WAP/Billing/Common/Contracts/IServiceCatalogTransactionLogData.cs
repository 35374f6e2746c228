/*
 * Logs a billable service catalog offer for a subscription and admin over a start to end time,
 * with processed and deleted flags and their times.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IServiceCatalogTransactionLogData
    {
        Int32 Id { get; set; }

        System.String SubscriptionId { get; set; }

        System.String AdminId { get; set; }

        System.String OfferId { get; set; }

        System.String OfferName { get; set; }

        System.String Description { get; set; }

        System.Decimal BillableAmount { get; set; }

        /// <summary>
        /// The flags sit beside non-nullable ProcessedTime and DeletedTime, so those times can hold
        /// a DateTime even when the flag is false. Read the flag, not the time, to learn the state.
        /// </summary>
        System.Boolean IsProcessed { get; set; }

        System.Boolean IsDeleted { get; set; }

        System.DateTime StartTime { get; set; }

        System.DateTime EndTime { get; set; }

        System.DateTime CreatedTime { get; set; }

        System.DateTime DeletedTime { get; set; }

        System.DateTime ProcessedTime { get; set; }
    }
}
