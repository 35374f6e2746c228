/*
 * Entity for the Subscriptions table, holding plan, state, admin, lifecycle timestamp, fee and
 * suspension fields plus navigations to a pricing profile, promotions and quota. The parameterless
 * constructor seeds each non-nullable timestamp with SqlDateTime.MinValue. The copy constructor
 * chains to it, runs DataMapper.Map, then re-applies only the source timestamps later than that
 * minimum and wraps the source pricing profile in a new PricingProfileData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common;
    using Common.Contracts;
    using Quota;
    using Newtonsoft.Json;
    using SelbeLix.Payment.Persistence.Sql.Data;

    [Table("Subscriptions")]
    public class SubscriptionData : ISubscriptionData
    {
        public SubscriptionData()
        {
            CreatedTime = SqlDateTime.MinValue.Value;
            UpdatedTime = SqlDateTime.MinValue.Value;
            QuotaUpdatedTime = SqlDateTime.MinValue.Value;
            DeletedTime = SqlDateTime.MinValue.Value;
            OneTimeFeeExpiryDate = SqlDateTime.MinValue.Value;
        }

        public SubscriptionData(ISubscriptionData data)
            : this()
        {
            DataMapper.Map(data, this);
            // Each date is copied from the source only when it is later than SqlDateTime.MinValue;
            // a source value at or below that minimum, such as DateTime.MinValue, is not
            // reassigned here, so the field keeps whatever value it held after mapping.
            if (data.CreatedTime > SqlDateTime.MinValue.Value)
            {
                this.CreatedTime = data.CreatedTime;
            }

            if (data.UpdatedTime > SqlDateTime.MinValue.Value)
            {
                this.UpdatedTime = data.UpdatedTime;
            }

            if (data.QuotaUpdatedTime > SqlDateTime.MinValue.Value)
            {
                this.QuotaUpdatedTime = data.QuotaUpdatedTime;
            }

            if (data.DeletedTime > SqlDateTime.MinValue.Value)
            {
                this.DeletedTime = data.DeletedTime;
            }

            if (data.OneTimeFeeExpiryDate > SqlDateTime.MinValue.Value)
            {
                this.OneTimeFeeExpiryDate = data.OneTimeFeeExpiryDate;
            }

            // A null profile leaves PricingProfile as mapping left it; otherwise the interface
            // object is wrapped in a new PricingProfileData entity, because the navigation
            // property is typed as the concrete entity.
            IPricingProfileData pricingProfileData = data.GetPricingProfile();
            if (pricingProfileData != null)
            {
                this.PricingProfile = new PricingProfileData(pricingProfileData);
            }
        }

        [Key]
        public string SubscriptionId { get; set; }
        public string PlanName { get; set; }
        public string SubscriptionName { get; set; }
        public int State { get; set; }
        public int LifeCycleState { get; set; }
        public string LastErrorMessage { get; set; }
        public string AdminId { get; set; }
        public string CoAdminIds { get; set; }
        public bool IsDeleted { get; set; }
        public int? QuotaId { get; set; }

        public DateTime CreatedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public DateTime QuotaUpdatedTime { get; set; }
        public DateTime DeletedTime { get; set; }
        public DateTime? LastProcessedCspLicenseTime { get; set; }
        public DateTime? LastProcessedResourceUtilizationTime { get; set; }

        public bool IsCleanupCompletedAfterDelete { get; set; }

        /// <summary>
        /// Nullable foreign key for the PricingProfile navigation below, so a subscription may have
        /// no pricing profile.
        /// </summary>
        public int? PricingProfileId { get; set; }

        public DateTime? CommitmentExpiryDate { get; set; }

        public bool ShouldApplyOneTimeFee { get; set; }
        public DateTime OneTimeFeeExpiryDate { get; set; }

        [MaxLength(100)]
        public string SuspendedBy { get; set; }

        public DateTime? SuspendedTime { get; set; }

        // With this rule, whenever there is any change to this entity, 
        // the RowVersion enforces the client to pull down the latest values from the server and merge them with their own changes. 
        [Timestamp]
        public byte[] RowVersion { get; set; }

        [JsonIgnore]
        [ForeignKey("PricingProfileId")]
        public virtual PricingProfileData PricingProfile { get; set; }

        /// <summary>
        /// Paired with the Subscription navigation on SubscriptionPromotionData, so EF treats both
        /// ends as one relationship; JsonIgnore keeps this list and PricingProfile out of
        /// Newtonsoft.Json output.
        /// </summary>
        [JsonIgnore]
        [InverseProperty("Subscription")]
        public virtual List<SubscriptionPromotionData> PromotionsList { get; set; }

        public virtual QuotaData Quota { get; set; }

        /// <summary>
        /// Returns the navigation property as its interface type; the copy constructor calls this
        /// on its source to pull the pricing profile.
        /// </summary>
        public IPricingProfileData GetPricingProfile()
        {
            return PricingProfile;
        }
    }
}
