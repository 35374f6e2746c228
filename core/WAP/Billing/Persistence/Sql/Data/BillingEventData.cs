/*
 * Maps the BillingEvents table, one row per event raised against a resource in a subscription,
 * with indexed subscription, provider, resource type and resource id columns. EventType and Status
 * are each mirrored by a string property that reads the enum name and parses text back, ignoring
 * null or unparseable input. CustomProperties is an in-memory dictionary that CustomPropertiesJson
 * serializes on every read and replaces on every write. The JSON text therefore always reflects
 * the dictionary at the moment it is read.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("BillingEvents")]
    public class BillingEventData : IBillingEventData
    {
        #region Constructor / Destructor

        public BillingEventData()
        {
            // A new event starts as Created and is stamped with the current UTC time.
            this.Status = BillingEventStatus.Created;
            this.CreatedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Does not run the parameterless constructor, so Status and CreatedTime come only from the
        /// mapping and otherwise keep their type defaults.
        /// </summary>
        public BillingEventData(IBillingEventData eventIn)
        {
            DataMapper.Map<IBillingEventData, BillingEventData>(eventIn, this);
        }

        #endregion

        #region Properties

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EventId
        {
            get;
            set;
        }

        [MaxLength(128)]
        [Index("IX_SubscriptionId")]
        public string SubscriptionId
        {
            get;
            set;
        }

        [MaxLength(128)]
        [Index("IX_ProviderName")]
        public string ProviderName
        {
            get;
            set;
        }

        [MaxLength(128)]
        [Index("IX_ResourceType")]
        public string ResourceType
        {
            get;
            set;
        }

        [MaxLength(128)]
        [Index("IX_ResourceId")]
        public string ResourceId
        {
            get;
            set;
        }

        public BillingEventType EventType
        {
            get;
            set;
        }

        public string EventTypeString
        {
            get
            {
                return EventType.ToString();
            }
            set
            {

                // Null, or text that Enum.TryParse can't match to a member name (case-sensitive),
                // leaves EventType unchanged. Numeric text is accepted as-is.
                if (value == null)
                {
                    return;
                }
                
                BillingEventType eventType;
                if (Enum.TryParse(value, out eventType))
                {
                    this.EventType = eventType;
                }
            }
        }

        public BillingEventStatus Status
        {
            get;
            set;
        }

        public string StatusString
        {
            get
            {
                return this.Status.ToString();
            }
            set
            {
                // Same rules as EventTypeString: null or unmatched text leaves Status untouched.
                if (value == null)
                {
                    return;
                }

                BillingEventStatus enumValue;
                if (Enum.TryParse(value, out enumValue))
                {
                    this.Status = enumValue;
                }
            }
        }

        [NotMapped]
        public IDictionary<string, string> CustomProperties
        {
            get;
            set;
        }

        [MaxLength(4000)]
        public string CustomPropertiesJson
        {
            get
            {
                // Serialized on each read, so a dictionary mapping "a" to "b" yields {"a":"b"} and
                // a null dictionary yields null. The MaxLength of 4000 bounds the JSON text, not
                // the number of entries.
                if (this.CustomProperties != null)
                {
                    return JsonConvert.SerializeObject(this.CustomProperties);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Deserializing replaces the whole dictionary rather than merging into it, and
                // null clears it. Malformed JSON makes DeserializeObject throw.
                if (value != null)
                {
                    this.CustomProperties = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                }
                else
                {
                    this.CustomProperties = null;
                }
            }
        }

        [MaxLength(100)]
        public string CreatedBy
        {
            get;
            set;
        }

        public DateTime CreatedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an event that has not been processed can carry no processed time at all.
        /// </summary>
        public DateTime? ProcessedTime
        {
            get;
            set;
        }

        [MaxLength(100)]
        public string ProcessedBy
        {
            get;
            set;
        }

        [MaxLength(1000)]
        public string Notes
        {
            get;
            set;
        }
        #endregion
    }
}
