/*
 * Stores a usage record in UsageRecords with its resource, subscription, time window and service
 * type, plus lists of key/value properties and resources. Through IUsageRecordData, those lists
 * appear as IEnumerable<IUsageRecordProperty>. The interface setters wrap each incoming item in a
 * child entity that points back to this record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("UsageRecords")]
    public class UsageRecordData : IUsageRecordData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EventId { get; set; }

        [MaxLength(128)]
        public string ExternalRecordId { get; set; }

        /// <summary>
        /// ResourceId, SubscriptionId, StartTime and EndTime form one unique index in that column
        /// order. The database therefore rejects a second record for the same resource,
        /// subscription and window.
        /// </summary>
        [MaxLength(128)]
        [Index("IX_ResourceSubscriptionStartEnd", 1, IsUnique=true)]
        public string ResourceId { get; set; }

        [Index("IX_ResourceSubscriptionStartEnd", 3, IsUnique=true)]
        public DateTime StartTime { get; set; }

        [Index("IX_ResourceSubscriptionStartEnd", 4, IsUnique=true)]
        public DateTime EndTime { get; set; }

        public string ServiceType { get; set; }

        [MaxLength(128)]
        [Index("IX_ResourceSubscriptionStartEnd", 2, IsUnique=true)]
        public string SubscriptionId { get; set; }

        public List<UsageRecordProperty> Properties { get; set; }
        public List<UsageRecordResource> Resources { get; set; }

        public UsageRecordData()
        {
            // Both ends of the window start at SQL Server's smallest datetime so that an unmapped
            // record can still be saved.
            StartTime = SqlDateTime.MinValue.Value;
            EndTime = SqlDateTime.MinValue.Value;
        }

        public UsageRecordData(IUsageRecordData data) : this()
        {
            DataMapper.Map(data, this);
        }

        IEnumerable<IUsageRecordProperty> IUsageRecordData.Properties
        {
            get
            {
                return this.Properties;
            }
            set
            {
                // The setter appends rather than replaces. Assigning two items and then three
                // leaves five properties, and assigning null only makes sure the list exists.
                if (this.Properties == null)
                {
                    this.Properties = new List<UsageRecordProperty>();
                }

                if (value != null)
                {
                    foreach (var item in value)
                    {
                        // Each copy gets UsageRecord = this so that the child row links to its
                        // parent.
                        this.Properties.Add(new UsageRecordProperty { Key = item.Key, Value = item.Value, UsageRecord = this });
                    }
                }
            }
        }

        IEnumerable<IUsageRecordProperty> IUsageRecordData.Resources
        {
            get
            {
                return this.Resources;
            }
            set
            {
                if (this.Resources == null)
                {
                    this.Resources = new List<UsageRecordResource>();
                }

                if (value != null)
                {
                    foreach (var item in value)
                    {
                        // Resources arrive as IUsageRecordProperty too but are stored as
                        // UsageRecordResource, with the same append and back-link rules.
                        this.Resources.Add(new UsageRecordResource { Key = item.Key, Value = item.Value, UsageRecord = this });
                    }
                }
            }
        }
    }
}
