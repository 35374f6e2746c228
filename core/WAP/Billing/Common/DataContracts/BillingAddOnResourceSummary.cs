/*
 * Summary of one add-on attached to a resource: its fee, instance and resource name, and created
 * and deleted times with ready-made display strings.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingAddOnResourceSummary
    {
        public string AddOnName { get; set; }

        public string AddOnId { get; set; }

        public decimal AddOnMonthlyFee { get; set; }

        public string AddOnMonthlyFeeString { get; set; }

        public string AddOnInstanceId { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime DeletedTime { get; set; }

        /// <summary>
        /// Formats with the current culture's full month name, a two-digit day and a four-digit
        /// year, then appends " UTC". No time-zone conversion is applied to CreatedTime.
        /// </summary>
        public string AddOnCreatedTimeString { get { return string.Format("{0} UTC", this.CreatedTime.ToString("MMMM dd, yyyy")); } }

        /// <summary>
        /// Built the same way from DeletedTime whether or not IsDeleted is set.
        /// </summary>
        public string AddOnDeletedTimeString { get { return string.Format("{0} UTC", this.DeletedTime.ToString("MMMM dd, yyyy")); } }

        public bool IsDeleted { get; set; }

        public string ResourceDisplayName { get; set; }
    }
}
