/*
 * Maps the ServiceCatalogTransactionLog table, one row per billable catalog offer charged to a
 * subscription over a start and end time. Processed and deleted flags are each paired with a
 * timestamp. Only a parameterless constructor exists; it sets all five DateTime properties to the
 * SQL minimum so a row built without them stays storable. The Subscription navigation is keyed by
 * SubscriptionId and left out of JSON.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("ServiceCatalogTransactionLog")]
    public class ServiceCatalogTransactionLogData : IServiceCatalogTransactionLogData
    {
        #region Constructor / Destructor

        public ServiceCatalogTransactionLogData()
            : base()
        {
            // These properties are non-nullable, so a time not yet set reads as
            // SqlDateTime.MinValue rather than null. Code can read IsProcessed and IsDeleted
            // directly instead of comparing times.
            this.CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.StartTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.EndTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.ProcessedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        #endregion

        #region Properties

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id
        {
            get;
            set;
        }

        public string SubscriptionId
        {
            get;
            set;
        }

        public string AdminId
        {
            get;
            set;
        }

        public string OfferId
        {
            get;
            set;
        }

        public string OfferName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Decimal keeps the amount exact in base ten.
        /// </summary>
        public decimal BillableAmount
        {
            get;
            set;
        }

        public bool IsProcessed
        {
            get;
            set;
        }

        public bool IsDeleted
        {
            get;
            set;
        }

        public System.DateTime StartTime
        {
            get;
            set;
        }

        public System.DateTime EndTime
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

        public System.DateTime ProcessedTime
        {
            get;
            set;
        }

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
