/*
 * Maps one row of the AddOnRequestStatus table. Each row holds the request status for an add-on
 * instance on a subscription, with a retry count, an error message and timestamps. The copy
 * constructor fills a new row from any IAddOnRequestStatusData. When the source exposes a
 * subscription, the constructor wraps it in a new SubscriptionData, so the Subscription
 * navigation, keyed by SubscriptionId, holds the concrete entity type. RequestStatusString mirrors
 * RequestStatus as text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("AddOnRequestStatus")]
    public class AddOnRequestStatusData : IAddOnRequestStatusData
    {
        #region Constructor / Destructor

        public AddOnRequestStatusData()
            : base()
        {
            // SqlDateTime.MinValue is the earliest value SQL Server's datetime type can hold, and
            // default(DateTime) lies before it. These placeholders keep an unsaved timestamp
            // storable until a real time is set.
            UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so any timestamp the mapping leaves
        /// untouched keeps the SQL minimum rather than default(DateTime).
        /// </summary>
        public AddOnRequestStatusData(IAddOnRequestStatusData data)
            : this()
        {
            DataMapper.Map<IAddOnRequestStatusData, AddOnRequestStatusData>(data, this);

            // The subscription is read through GetSubscription and copied into a new
            // SubscriptionData. When the source has none, Subscription stays null and
            // SubscriptionId is whatever the mapping set.
            var subs = data.GetSubscription();
            if (null != subs)
            {
                this.Subscription = new SubscriptionData(subs);
            }
        }

        #endregion

        #region Public Method

        public ISubscriptionData GetSubscription()
        {
            return this.Subscription;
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
        [MaxLength(128)]
        public string SubscriptionId
        {
            get;
            set;
        }

        [MaxLength(128)]
        public string AdminId
        {
            get;
            set;
        }

        [MaxLength(600)]
        public string AddOnName
        {
            get;
            set;
        }

        [MaxLength(128)]
        public string AddOnId
        {
            get;
            set;
        }

        [MaxLength(128)]
        public string AddOnInstanceId
        {
            get;
            set;
        }

        public AddOnStatusEnum RequestStatus
        {
            get;
            set;
        }

        public string RequestStatusString
        {
            get
            {
                return RequestStatus.ToString();
            }
            set
            {
                // Null is ignored, and so is any text that Enum.TryParse rejects, since it matches
                // member names case-sensitively; either way RequestStatus keeps its value. A
                // numeric string such as "7" is accepted even when no member has that value.
                if (value == null)
                {
                    return;
                }

                AddOnStatusEnum enumValue;
                if (Enum.TryParse(value, out enumValue))
                {
                    RequestStatus = enumValue;
                }
            }
        }

        public int RetryCount
        {
            get;
            set;
        }

        public bool IsDeleted
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public System.DateTime CreatedTime
        {
            get;
            set;
        }

        public System.DateTime DeletedTime
        {
            get;
            set;
        }

        public System.DateTime UpdatedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Left out of JSON output. SubscriptionId is the foreign key for this navigation.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription
        {
            get;
            set;
        }

        #endregion
    }
}
