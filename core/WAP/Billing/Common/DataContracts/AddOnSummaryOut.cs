/*
 * Flat record of one add-on instance on a subscription, with its admin and its creation and
 * deletion times.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class AddOnSummaryOut
    {
        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public string AddOnId { get; set; }


        public string AddOnInstanceId { get; set; }


        public bool IsDeleted { get; set; }

        public string AddOnName { get; set; }

        public string AdminId { get; set; }

        /// <summary>
        /// Not nullable, so it always holds a value; read it only when IsDeleted is true.
        /// </summary>
        public DateTime DeletedTime { get; set; }

        public DateTime CreatedTime { get; set; }

    }
}
