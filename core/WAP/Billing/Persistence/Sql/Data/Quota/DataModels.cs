/*
 * Entity classes for daily, monthly and hourly quota records that differ only in table name and
 * the record interface they implement; the fields and the constructor logic that fills them come
 * from AzureStackQuotaRecordBase. Each class forwards its five- and seven-argument constructors
 * unchanged to the base, and its interface constructor hands the source record to DataMapper.Map.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota
{
    [Table("AzureStackQuotaDailyRecords")]
    public class AzureStackQuotaDailyData : AzureStackQuotaRecordBase, IAzureStackQuotaDailyRecord
    {
        /// <summary>
        /// Entity Framework needs a parameterless constructor to materialize rows; all
        /// initialization is left to the base.
        /// </summary>
        public AzureStackQuotaDailyData() : base() { }

        /// <summary>
        /// Takes no time window; the seven-argument form below also passes start and end times to
        /// the base.
        /// </summary>
        public AzureStackQuotaDailyData(string subscriptionId, string userId, string serviceProvider, string resourceName, string resourceDisplayName)
            : base(subscriptionId, userId, serviceProvider, resourceName, resourceDisplayName)
        { }

        public AzureStackQuotaDailyData(string subscriptionId, string userId,
            string serviceProvider, string resourceName, string resourceDisplayName, DateTime startTime, DateTime endTime)
            : base(subscriptionId, userId, serviceProvider, resourceName, resourceDisplayName, startTime, endTime)
        { }

        /// <summary>
        /// No initializer is written, so the base parameterless constructor still runs first and
        /// DataMapper.Map then writes over whatever it set; the monthly and hourly classes behave
        /// the same way.
        /// </summary>
        public AzureStackQuotaDailyData(IAzureStackQuotaDailyRecord data)
        {
            DataMapper.Map(data, this);
        }
    }

    [Table("AzureStackQuotaMonthlyRecords")]
    public class AzureStackQuotaMonthlyData : AzureStackQuotaRecordBase, IAzureStackQuotaMonthlyRecord
    {
        public AzureStackQuotaMonthlyData() : base() { }

        public AzureStackQuotaMonthlyData(string subscriptionId, string userId, string serviceProvider, string resourceName, string resourceDisplayName)
            : base(subscriptionId, userId, serviceProvider, resourceName, resourceDisplayName)
        { }

        public AzureStackQuotaMonthlyData(string subscriptionId, string userId,
            string serviceProvider, string resourceName, string resourceDisplayName, DateTime startTime, DateTime endTime)
            : base(subscriptionId, userId, serviceProvider, resourceName, resourceDisplayName, startTime, endTime)
        { }

        public AzureStackQuotaMonthlyData(IAzureStackQuotaMonthlyRecord data)
        {
            DataMapper.Map(data, this);
        }
    }

    /// <summary>
    /// Same shape as the daily class, bound to the hourly table and interface.
    /// </summary>
    [Table("AzureStackQuotaHourlyRecords")]
    public class AzureStackQuotaHourlyData : AzureStackQuotaRecordBase, IAzureStackQuotaHourlyRecord
    {
        public AzureStackQuotaHourlyData() : base() { }

        public AzureStackQuotaHourlyData(string subscriptionId, string userId, string serviceProvider, string resourceName, string resourceDisplayName)
            : base(subscriptionId, userId, serviceProvider, resourceName, resourceDisplayName)
        { }

        public AzureStackQuotaHourlyData(string subscriptionId, string userId,
            string serviceProvider, string resourceName, string resourceDisplayName, DateTime startTime, DateTime endTime)
            : base(subscriptionId, userId, serviceProvider, resourceName, resourceDisplayName, startTime, endTime)
        { }

        public AzureStackQuotaHourlyData(IAzureStackQuotaHourlyRecord data)
        {
            DataMapper.Map(data, this);
        }
    }
}
