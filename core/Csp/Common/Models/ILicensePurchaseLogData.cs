/*
 * Defines the fields of a license purchase log record: ids for the subscription, admin, customer
 * tenant and offer, a quantity, a time span, and two key-value maps, each paired with a string
 * member suffixed Json, plus a RowVersion byte array.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public interface ILicensePurchaseLogData
    {
        int Id { get; set; }

        string SubscriptionId { get; set; }
        string AdminId { get; set; }

        string CustomerTenantId { get; set; }


        string CspSubscriptionId { get; set; }


        string OfferId { get; set; }


        string OfferName { get; set; }


        int Quantity { get; set; }

        DateTime LicenseStartTime { get; set; }
        /// <summary>
        /// Nullable, unlike LicenseStartTime, so a record can exist with no end time.
        /// </summary>
        DateTime? LicenseEndTime { get; set; }

        IDictionary<string, string> Properties { get; set; }
        string PropertiesJson { get; set; }

        IDictionary<string, string> Resources { get; set; }
        string ResourcesJson { get; set; }


        String UpdatedByUser { get; set; }

        byte[] RowVersion { get; set; }
    }
}
