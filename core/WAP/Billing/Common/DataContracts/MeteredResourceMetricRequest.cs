/*
 * Requests metrics for one metered resource pricing id over an optional time window; either bound
 * may be null.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class MeteredResourceMetricRequest
    {
        public long MeteredResourcePricingId { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }
    }
}
