/*
 * Abstract Entity Framework base of the hourly, daily and monthly Azure Stack quota records. It
 * also provides extension methods that build query expressions for finding the stored row a new
 * record repeats. AreBasicallyEqual matches on resource identity and start time; AreEqual also
 * requires the same quota numbers. Constructors chain to the parameterless one, so both times and
 * CreatedTime always hold a value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota
{
    /// <summary>
    /// Columns shared by the hourly, daily and monthly Azure Stack quota records.
    /// </summary>
    public abstract class AzureStackQuotaRecordBase : IAzureStackQuotaRecord
    {
        /// <summary>
        /// The database assigns the value on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [MaxLength(128)]
        public string SubscriptionId { get; set; }

        [MaxLength(128)]
        public string UserId { get; set; }

        [MaxLength(128)]
        public string ServiceProvider { get; set; }

        [MaxLength(256)]
        public string ResourceName { get; set; }

        [MaxLength(256)]
        public string ResourceDisplayName { get; set; }

        /// <summary>
        /// The quota limit and the consumption are decimals, compared exactly by AreEqual.
        /// </summary>
        public decimal MaxQuota { get; set; }

        public decimal ConsumedQuota { get; set; }

        [MaxLength(128)]
        public string UnitDisplayName { get; set; }

        public bool IsProcessed { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime CreatedTime { get; set; }

        protected AzureStackQuotaRecordBase()
        {
            // SqlDateTime.MinValue keeps an unset period inside the SQL Server datetime range,
            // which the DateTime default is not.
            StartTime = EndTime = SqlDateTime.MinValue.Value;
            // CreatedTime is recorded in UTC at construction. A loaded row overwrites it with the
            // stored value.
            CreatedTime = DateTime.UtcNow;
        }

        protected AzureStackQuotaRecordBase(string subscriptionId, string userId, string serviceProvider, string resourceName, string resourceDisplayName)
            : this()
        {
            SubscriptionId = subscriptionId;
            UserId = userId;
            ServiceProvider = serviceProvider;
            ResourceName = resourceName;
            ResourceDisplayName = resourceDisplayName;
        }

        /// <summary>
        /// The chain passes through the parameterless constructor before the real period replaces
        /// the placeholder times.
        /// </summary>
        protected AzureStackQuotaRecordBase(string subscriptionId, string userId, string serviceProvider, string resourceName, string resourceDisplayName, DateTime startTime, DateTime endTime)
            : this(subscriptionId, userId, serviceProvider, resourceName, resourceDisplayName)
        {
            StartTime = startTime;
            EndTime = endTime;
        }
    }

    /// <summary>
    /// Queries for the stored quota record that a new one repeats.
    /// </summary>
    public static class AzureStackQuotaRecordExtensions
    {
        /// <summary>
        /// Same subscription, provider and resource for the same start time.
        /// </summary>
        public static Expression<Func<T, bool>> AreBasicallyEqual<T>(this T record, DateTime startTime) where T : class, IAzureStackQuotaRecord
        {
            // The values are copied so the expression carries plain values, not the record object.
            string subscriptionId = record.SubscriptionId;
            string serviceProvider = record.ServiceProvider;
            string resourceName = record.ResourceName;
            // UserId, display names and amounts are ignored, so the same resource with a changed
            // quota still matches.
            return x => x.SubscriptionId == subscriptionId && x.ServiceProvider == serviceProvider
                && x.ResourceName == resourceName && x.StartTime == startTime;
        }

        /// <summary>
        /// As AreBasicallyEqual, with the same quota and consumption too.
        /// </summary>
        public static Expression<Func<T, bool>> AreEqual<T>(this T record, DateTime startTime) where T : class, IAzureStackQuotaRecord
        {
            // AreEqual catches only an unchanged repeat: consumption moving from 10 to 12 fails
            // this match, while AreBasicallyEqual still finds the row.
            string subscriptionId = record.SubscriptionId;
            string serviceProvider = record.ServiceProvider;
            string resourceName = record.ResourceName;
            decimal maxQuota = record.MaxQuota;
            decimal consumedQuota = record.ConsumedQuota;
            return x => x.SubscriptionId == subscriptionId && x.ServiceProvider == serviceProvider
                && x.ResourceName == resourceName && x.StartTime == startTime
                && x.MaxQuota == maxQuota && x.ConsumedQuota == consumedQuota;
        }
    }
}
