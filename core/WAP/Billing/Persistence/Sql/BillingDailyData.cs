/*
 * Entity Framework entity mapped to the BillingDailyRecords table. It holds one daily billing
 * record: the shared BillingRecordBase fields plus a display name and a count. An instance can be
 * built empty, from identifying fields with or without a time range (both passed to the base
 * constructor), or copied from any IBillingDailyRecord through DataMapper.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql {

    using System;
    using System.Data.SqlTypes;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using Billing.Common.Contracts;
    using Billing.Common;

    [Table("BillingDailyRecords")]
    public class BillingDailyData : BillingRecordBase, IBillingDailyRecord
    {
        [MaxLength(500)]
        public string MeteredResourceDisplayName { get; set; } // Current DisplayName (from MeteredResourcePricingDataId) may not be the same as at the time of billing

        public int Count { get; set; }

        public BillingDailyData()
        {
        }

        public BillingDailyData(string subscriptionId, string providerName, string serviceType, string resourceId, string meteredResourceName)
            : base(subscriptionId, providerName, serviceType, resourceId, meteredResourceName)
        {

        }

        public BillingDailyData(string subscriptionId, string providerName, string serviceType, string resourceId, string meteredResourceName, DateTime startTime, DateTime endTime)
            : base(subscriptionId, providerName, serviceType, resourceId, meteredResourceName, startTime, endTime)
        {

        }

        /// <summary>
        /// Implicitly runs the parameterless base constructor and then copies the given record's
        /// fields into this new entity.
        /// </summary>
        public BillingDailyData(IBillingDailyRecord data)
        {
            DataMapper.Map<IBillingDailyRecord, BillingDailyData>(data, this);
        }

    }
}
