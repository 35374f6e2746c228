/*
 * Entity Framework entity for the BillingHourlyRecords table, holding one hourly usage record on
 * top of BillingRecordBase. Readiness is stored once, in the indexed IsNotReadyForProcessing
 * column. The unmapped IsReadyForProcessing property exposes the same value inverted, so the two
 * always read as opposites. Constructors match the daily record: empty, from identifying fields
 * with or without a time range, or copied from an IBillingHourlyRecord through DataMapper.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql {

    using System;
    using System.Data.SqlTypes;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using Billing.Common.Contracts;
    using Billing.Common;

    using SelbeLix.WAP.Billing.Common;


    [Table("BillingHourlyRecords")]
    public class BillingHourlyData : BillingRecordBase, IBillingHourlyRecord
    {
        
        public long? UsageEventId { get; set; }
        
        /// <summary>
        /// Stored in the UsageSource column as free text of at most 50 characters.
        /// </summary>
        [Column("UsageSource")]
        [MaxLength(50)]
        public string UsageSourceString { get; set; } // to keep Legacy CSP and Enterprise
                

        [Index("IX_IsNotReadyForProcessing")]
        public bool IsNotReadyForProcessing { get; set; }

        /// <summary>
        /// Not stored: setting it to true writes false to IsNotReadyForProcessing, so database
        /// queries must filter on the stored column.
        /// </summary>
        [NotMapped]
        public bool IsReadyForProcessing
        {
            get { return !this.IsNotReadyForProcessing; }
            set { this.IsNotReadyForProcessing = ! value; }
        }
        
        /// <summary>
        /// Units for this hour already mutliplied by UnitMultiplier. Used for idempotency 
        /// </summary>
        public double AggregatedUnits { get; set; }

        public BillingHourlyData()
        {
        }

        public BillingHourlyData(string subscriptionId, string providerName, string serviceType, string resourceId, string meteredResourceName)
            : base(subscriptionId, providerName, serviceType, resourceId, meteredResourceName)
        {

        }

        public BillingHourlyData(string subscriptionId, string providerName, string serviceType, string resourceId, string meteredResourceName, DateTime startTime, DateTime endTime)
            : base(subscriptionId, providerName, serviceType, resourceId, meteredResourceName, startTime, endTime)
        {

        }

        public BillingHourlyData(IBillingHourlyRecord data)
        {
            DataMapper.Map<IBillingHourlyRecord, BillingHourlyData>(data, this);
        }

    }
}
