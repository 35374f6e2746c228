/*
 * Abstract base of the billing records, mapped by Entity Framework. It holds the resource key,
 * period, units, costs and processing flags. The Properties dictionary is stored only through its
 * JSON form in PropertiesJson. The AreBasicallyEqual matchers find a stored row for the same
 * subscription, resource, price and start time, either as a compiled delegate for in-memory lists
 * or as an expression for a database query. All constructors chain to the parameterless one, so
 * CreatedTime is always set.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq.Expressions;

    using Newtonsoft.Json;

    using SelbeLix.WAP.Billing.Common.Contracts;

    /// <summary>
    /// Columns shared by the hourly, daily and monthly billing records: the resource key, the
    /// period, the units and costs and the processing state.
    /// </summary>
    public abstract class BillingRecordBase : IBillingRecord
    {
        /// <summary>
        /// The database assigns the value, so it stays 0 until the row is saved.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [MaxLength(128)]
        public string SubscriptionId { get; set; }

        [MaxLength(128)]
        public string ProviderName { get; set; }

        [MaxLength(128)]
        public string ServiceType { get; set; }

        [MaxLength(500)]
        public string ResourceId { get; set; }

        [MaxLength(500)]
        public string MeteredResourceName { get; set; }

        /// <summary>
        /// Part of the match key in AreBasicallyEqualExpression, so the same resource billed under
        /// two prices gives two separate records.
        /// </summary>
        public long MeteredResourcePricingDataId { get; set; }

        /// <summary>
        /// Never stored directly; PropertiesJson carries the value to and from the column.
        /// </summary>
        [NotMapped]
        public IDictionary<string, string> Properties { get; set; }

        /// <summary>
        /// The mapped form of Properties, as a JSON object of string values.
        /// </summary>
        [MaxLength]
        public string PropertiesJson
        {
            // The dictionary is serialized on every read, so changes made to it in place are
            // picked up when the entity is saved. A null dictionary stays a null column, never the
            // text "null".
            get { return Properties == null ? null : JsonConvert.SerializeObject(Properties); }
            // Loading a row replaces the dictionary. For example, {"region":"west"} becomes a new
            // dictionary with one entry.
            set { Properties = value == null ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(value); }
        }

        public int Count { get; set; }

        public double Units { get; set; }

        public decimal Cost { get; set; }

        public double BillableUnits { get; set; }

        public decimal BillableCost { get; set; }

        /// <summary>
        /// The index on StartTime serves the StartTime test in the match expression.
        /// </summary>
        [Index]
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// The indexes on IsProcessed and IsError support finding records by processing state.
        /// </summary>
        [Index]
        public bool IsProcessed { get; set; }

        [Index]
        public bool IsError { get; set; }

        public string ErrorText { get; set; }

        public string PricingProfileHierarchy { get; set; }

        public decimal MarkupPercent { get; set; }

        protected BillingRecordBase()
        {
            // Recorded in UTC when the object is built. When Entity Framework loads a row, it
            // overwrites this with the stored value.
            CreatedTime = DateTime.UtcNow;
        }

        protected BillingRecordBase(string subscriptionId, string providerName, string serviceType, string resourceId, string meteredResourceName)
            : this()
        {
            SubscriptionId = subscriptionId;
            ProviderName = providerName;
            ServiceType = serviceType;
            ResourceId = resourceId;
            MeteredResourceName = meteredResourceName;
        }

        /// <summary>
        /// Every constructor reaches this() through the chain, so all of them set CreatedTime.
        /// </summary>
        protected BillingRecordBase(string subscriptionId, string providerName, string serviceType, string resourceId, string meteredResourceName, DateTime startTime, DateTime endTime)
            : this(subscriptionId, providerName, serviceType, resourceId, meteredResourceName)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// Matches a stored record of type T that is for the same subscription, resource, metered
        /// resource price and start time as record.
        /// </summary>
        public static Func<T, bool> AreBasicallyEqual<T>(IBillingRecord record, DateTime startTime) where T : class, IBillingRecord
        {
            // The expression is compiled anew on every call. Callers matching many records pay
            // that cost each time.
            return AreBasicallyEqualExpression<T>(record, startTime).Compile();
        }

        /// <summary>
        /// The same match as AreBasicallyEqual, as an expression a database query can run.
        /// </summary>
        public static Expression<Func<T, bool>> AreBasicallyEqualExpression<T>(IBillingRecord record, DateTime startTime) where T : class, IBillingRecord
        {
            // The values are copied into locals so the expression holds plain values rather than
            // the record, and a query receives them as parameters.
            string subscriptionId = record.SubscriptionId;
            string providerName = record.ProviderName;
            string serviceType = record.ServiceType;
            string resourceId = record.ResourceId;
            string meteredResourceName = record.MeteredResourceName;
            long pricingDataId = record.MeteredResourcePricingDataId;

            // Counts, units, costs, EndTime and flags are not compared, so a record whose cost has
            // changed still matches. startTime comes from the caller, not from record.
            return x => x.SubscriptionId == subscriptionId
                && x.ProviderName == providerName
                && x.ServiceType == serviceType
                && x.ResourceId == resourceId
                && x.MeteredResourceName == meteredResourceName
                && x.MeteredResourcePricingDataId == pricingDataId
                && x.StartTime == startTime;
        }
    }
}
