/*
 * Maps raw usage records and per-resource summary metrics to database tables. UsageRecordData
 * keeps subscription, provider, service and resource identifiers, a time range and processing
 * flags. It stores its two string dictionaries as JSON text columns, and a row version guards
 * concurrent updates. UsageResourceSummaryMetricsData keeps min, max, sum, average and count for
 * one resource within an hourly summary row, keyed by that row's key and the resource name.
 */
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using System;
using System.Collections.Generic;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("RawUsageRecords")]
    public class UsageRecordData : IUsageRecord
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The stored column is named UsageSource, not after this property.
        /// </summary>
        [Column("UsageSource")]
        [MaxLength(50)]
        public string UsageSourceString { get; set; }

        public long EventId { get; set; }

        [Required()]
        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId
        {
            get;
            set;
        }

        [MaxLength(128)]
        public string ExternalRecordId { get; set; }

        [MaxLength(128)]
        public string ProviderName
        {
            get;
            set;
        }

        [MaxLength(128)]
        public string ServiceType
        {
            get;
            set;
        }


        [MaxLength(128)]
        public string ResourceId
        {
            get;
            set;
        }

        /// <summary>
        /// Not mapped itself. PropertiesJson is the stored form, and the two stay in step through
        /// that property's accessors.
        /// </summary>
        [NotMapped]
        public IDictionary<string, string> Properties { get; set; }

        [MaxLength]
        public string PropertiesJson
        {
            // Serialises on every read, so edits made to the dictionary after loading appear in
            // the next save. A dictionary holding cpu=2 reads as {"cpu":"2"}, and a null
            // dictionary reads as null.
            get
            {
                if (this.Properties != null)
                {
                    return JsonConvert.SerializeObject(this.Properties);
                }
                return null;
            }
            set
            {
                // Non-null JSON replaces Properties with a new Dictionary; null text clears it.
                if (value != null)
                {
                    this.Properties = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                }
                else
                {
                    this.Properties = null;
                }
            }
        }

        [NotMapped]
        public IDictionary<string, string> Resources { get; set; }

        [MaxLength]
        public string ResourcesJson
        {
            get
            {
                if (this.Resources != null)
                {
                    return JsonConvert.SerializeObject(this.Resources);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    this.Resources = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                }
                else
                {
                    this.Resources = null;
                }
            }
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime ProcessedTime { get; set; }

        public bool IsProcessed { get; set; }

        /// <summary>
        /// Database row version: an update whose loaded value no longer matches the stored one
        /// fails as a concurrency conflict.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }

        public UsageRecordData()
        {
            // Times not yet known start at the earliest SQL Server datetime value, since
            // DateTime's default lies outside that column range. CreatedTime is the construction
            // moment in UTC.
            this.StartTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.EndTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.ProcessedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.CreatedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Does not chain to the empty constructor. After mapping, it overwrites CreatedTime with
        /// the current UTC time and resets ProcessedTime, whatever the source held. It then assigns
        /// the source's own dictionary objects, so changes made through either record show in the
        /// other.
        /// </summary>
        public UsageRecordData(IUsageRecord data)
        {
            DataMapper.Map<IUsageRecord, UsageRecordData>(data, this);

            this.CreatedTime = DateTime.UtcNow;
            this.ProcessedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

            this.Resources = data.Resources;
            this.Properties = data.Properties;
        }

        /// <summary>
        /// Builds a UsageRecord from any IUsageRecord through DataMapper, then assigns Resources
        /// and Properties directly, sharing the source's dictionary objects.
        /// </summary>
        public static UsageRecord MapToUsageRecord(IUsageRecord r)
        {
            UsageRecord record = DataMapper.Map<IUsageRecord, UsageRecord>(r);
            record.Resources = r.Resources;
            record.Properties = r.Properties;

            return record;
        }
    }

    public class UsageResourceSummaryMetricsData
    {
        public const string _DELIN = ":";

        private String _summaryMetricsKey;
        [Key]
        public string SummaryMetricsKey 
        {
            // Built on first read when unset, then cached. SummaryInfoKey "h1" and ResourceName
            // "cpu" give "h1:cpu". Later changes to either part do not update it, and if both are
            // null at first read the cached key is ":".
            get
            {
                if (_summaryMetricsKey == null)
                {
                    _summaryMetricsKey = SummaryInfoKey + ":" + ResourceName;
                }
                return _summaryMetricsKey;
            }
            set
            {
                _summaryMetricsKey = value;
            }
        }
        public string ResourceName { get; set; }
        public string SummaryInfoKey { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Sum { get; set; }
        public double Avg { get; set; }
        public long Count { get; set; }

        [ForeignKey("SummaryInfoKey")]
        public virtual BillingHourlyData SummaryInfo { get; set; }

        public UsageResourceSummaryMetricsData()
        {
        }
        /// <summary>
        /// Sets both key parts so SummaryMetricsKey can be derived on first read.
        /// </summary>
        public UsageResourceSummaryMetricsData(string summaryInfoKey, string resourceName)
        {
            this.SummaryInfoKey = summaryInfoKey;
            this.ResourceName = resourceName;
        }
    }
}
