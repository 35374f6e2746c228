/*
 * Maps the SubscriptionMinimumMonthlyFeeLog table. Each row ties a subscription and a pricing
 * profile to a minimum monthly fee and a billable minimum monthly fee for a period bounded by
 * StartTime and EndTime. The row also carries SubscriptionUpdatedTime, subscription deletion
 * fields and an IsProcessed flag. Two navigations are excluded from JSON: PricingProfile through
 * PricingProfileId and Subscription through SubscriptionId.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("SubscriptionMinimumMonthlyFeeLog")]
    public class SubscriptionMinimumMonthlyFeeData : ISubscriptionMinimumMonthlyFeeData
    {
        #region Constructor / Destructor

        public SubscriptionMinimumMonthlyFeeData()
            : base()
        {
            // All six timestamps start at the SQL minimum because they are non-nullable and
            // default(DateTime) falls outside SQL datetime range.
            this.SubscriptionUpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.SubscriptionDeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.StartTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.EndTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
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

        public string AdminId
        {
            get;
            set;
        }

        /// <summary>
        /// A non-nullable int, so the foreign key to PricingProfile is always present. An unset
        /// value is 0.
        /// </summary>
        public int PricingProfileId
        {
            get;
            set;
        }

        public string SubscriptionId
        {
            get;
            set;
        }

        public System.DateTime SubscriptionUpdatedTime
        {
            get;
            set;
        }

        public System.DateTime CreatedTime
        {
            get;
            set;
        }

        public System.DateTime UpdatedTime
        {
            get;
            set;
        }

        public decimal MinimumMonthlyFee
        {
            get;
            set;
        }

        public bool IsProcessed
        {
            get;
            set;
        }

        public bool IsSubscriptionDeleted
        {
            get;
            set;
        }

        public System.DateTime SubscriptionDeletedTime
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

        /// <summary>
        /// Stored separately from MinimumMonthlyFee; nothing here derives one from the other.
        /// </summary>
        public decimal BillableMinimumMonthlyFee
        {
            get;
            set;
        }

        [JsonIgnore]
        [ForeignKey("PricingProfileId")]
        public virtual PricingProfileData PricingProfile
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
