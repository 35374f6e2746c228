/*
 * Persists an alert rule in the AlertRules table, storing enum and object values as text so they
 * fit in plain columns. Applicability lives in the private _applicability field and is written to
 * the AlertApplicability column through ApplicabilityString. DeliveryMethod likewise round-trips
 * through DeliveryMethodString. The condition set is kept as JSON in ConditionsJson; Conditions
 * decodes and encodes it on every access, writing type names so derived condition objects come
 * back as their own types. NextCheck and LastTriggerAt start at the SQL minimum.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("AlertRules")]
    public partial class AlertRuleData : IAlertRuleData, IAlertRuleDef
    {
        /// <summary>
        /// TypeNameHandling.Objects writes a $type entry for each object, so a ConditionCollection
        /// holding subclasses deserializes back to those subclasses rather than to its declared
        /// element type.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSetting = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects
        };

        #region Constructor / Destructor

        public AlertRuleData()
            : base()
        {
            // Both start at the earliest SQL datetime, which is earlier than any real check or
            // trigger time.
            this.NextCheck = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.LastTriggerAt = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public AlertRuleData(IAlertRuleData data)
            : this()
        {
            // The mapping runs after the defaults above, so values from data overwrite them.
            DataMapper.Map<IAlertRuleData, AlertRuleData>(data, this);
        }

        #endregion

        #region Properties

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id
        {
            get;
            set;
        }

        [NotMapped]
        private AlertApplicability _applicability;

        [NotMapped]
        public AlertApplicability Applicability
        {
            get { return _applicability; }
            set { _applicability = value; }
        }


        [Column("AlertApplicability")]
        [MaxLength(100)]
        [Index("IX_Applicability", IsUnique = false)]
        public string ApplicabilityString
        {
            get { return _applicability.ToString(); }
            set 
            {
                // Null or empty text is ignored and the current applicability is kept. Otherwise
                // parsing is handed to TryParseEnum, with AlertApplicability.None supplied as its
                // fallback argument.
                if (string.IsNullOrEmpty(value))
                    return;
                _applicability = value.TryParseEnum(AlertApplicability.None);
            }
        }

        [MaxLength(400)]
        [Index("IX_UserId", IsUnique = false)]
        public string UserId
        {
            get;
            set;
        }

        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionID
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string RuleProviderId
        {
            get;
            set;
        }

        /// <summary>
        /// The datetime when this rule should next be processed
        /// </summary>
        [Index("IX_NextCheck", IsUnique = false)]
        public DateTime NextCheck
        {
            get;
            set;
        }

        [MaxLength]
        public string ConditionsJson
        {
            get;
            set;
        }

        [NotMapped]
        public ConditionCollection Conditions
        {
            get
            {
                // Each read deserializes a fresh ConditionCollection. Changes made to the returned
                // object are not saved until it is assigned back through the setter.
                if (string.IsNullOrEmpty(ConditionsJson))
                    return null;
                return JsonConvert.DeserializeObject<ConditionCollection>(ConditionsJson, JsonSetting);
            }
            set
            {
                // Assigning null leaves ConditionsJson as it was. To clear the conditions, set
                // ConditionsJson itself to null or empty, which the getter then reports as null.
                if (value != null)
                    ConditionsJson = JsonConvert.SerializeObject(value, JsonSetting);
            }
        }

        public DateTime LastTriggerAt
        {
            get;
            set;
        }

       
        public NotificationDeliveryMethod DeliveryMethod
        {
            get;
            set;
        }

        [Column("DeliveryMethodString")]
        [MaxLength(50)]
        public string DeliveryMethodString
        {
            get { return DeliveryMethod.ToString(); }
            // The setter is private, so only this class's code sets the text directly. Null or
            // empty text keeps the current DeliveryMethod.
            private set 
            {
                if (!string.IsNullOrEmpty(value))
                    DeliveryMethod = EnumExtensions.ParseEnum<NotificationDeliveryMethod>(value);
            }
        }

        public string NotificationEmails
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get;
            set;
        }

        public bool IsSendAlertToAccountAdmin
        {
            get;
            set;
        }

        public bool IsSendAlertToAllCoAdmins
        {
            get;
            set;
        }

        public bool IsCreatedByAdmin
        {
            get;
            set;
        }

        [MaxLength(400)]
        public string CreatedByUser
        {
            get;
            set;
        }
        #endregion
    }
}
