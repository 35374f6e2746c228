/*
 * Links a subscription to a billing profile as one row of the BillingAccountTenantProfiles table,
 * and exposes that profile through the IBillingProfile contract. The two-column unique index
 * allows each SubscriptionId and BillingProfileId pair once, so a subscription can link to several
 * profiles but never to the same profile twice.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("BillingAccountTenantProfiles")]
    public class BillingAccountProfileMapperData : IBillingProfile
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Required]
        [Index("IX_SubscriptionId_BillingProfileId", 1, IsUnique = true)]
        [MaxLength(128)]
        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        [Required]
        [Index("IX_SubscriptionId_BillingProfileId", 2, IsUnique = true)]
        public long BillingProfileId { get; set; }

        [ForeignKey("BillingProfileId")]
        public virtual TenantBasicProfileData BillingProfile { get; set; }

        public BillingAccountProfileMapperData()
        {
        }

        public BillingAccountProfileMapperData(IBillingProfile data)
        {
            // Fills this new row from any IBillingProfile through DataMapper.Map.
            DataMapper.Map<IBillingProfile, BillingAccountProfileMapperData>(data, this);
        }

        /// <summary>
        /// Returns the navigation joined on BillingProfileId, typed as the contract interface, and
        /// null while that navigation is unset.
        /// </summary>
        public ITenantBasicProfile GetBillingProfile()
        {
            return this.BillingProfile;
        }


    }
}
