/*
 * Holds the hourly billing records from usage processing; HourlyRecords stays null until a caller
 * assigns it.
 */
using System.Collections.Generic;

using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class BillingUsageProcessorResult : IBillingUsageProcessorResult
    {
        public List<IBillingHourlyRecord> HourlyRecords { get; set; }

        public BillingUsageProcessorResult()
        {

        }
    }
}
