/*
 * Maps a subscription record kept in BillingSubscriptions, keyed by its subscription id string
 * rather than a generated number, with plan, owner, sync-state and deletion fields. It also holds
 * the add-on references that point back at it through their SubscriptionID foreign key. It can be
 * filled from the Subscription data contract through DataMapper.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common;
    using Microsoft.WindowsAzurePack.Samples.DataContracts;
    using System;
    using System.Collections.Generic;
    using Data;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;

    [Table("BillingSubscriptions")]
    public class BillingSubscriptionData : IBillingSubscription
    {
        [Key]
        public string SubscriptionID { get; set; }

        public string SubscriptionName { get; set; }

        public string AccountAdminLiveEmailId { get; set; }

        public string PlanId { get; set; }

        public SubscriptionState State { get; set; }

        public ActivationSyncState ActivationSyncState { get; set; }

        public DateTime Created { get; set; }

        public string LastErrorMessage { get; set; }

        public string OfferCategory { get; set; }

        public string OfferFriendlyName { get; set; }

        public QuotaSyncState QuotaSyncState { get; set; }

        public string RegisteredServices { get; set; }

        public string ServiceAdminLiveEmailId { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime DeletedTime { get; set; }

        /// <summary>
        /// Virtual so the ORM can load the add-on rows lazily when proxies are enabled.
        /// </summary>
        virtual public ICollection<SubscriptionAddOnReferenceData> PlanAddOnReferences { get; set; }

        public BillingSubscriptionData() 
        {
            // Both times start at the earliest value a SQL Server datetime column accepts, because
            // DateTime's default is earlier and could not be saved.
            this.Created = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            
        }

        public BillingSubscriptionData(Subscription data)
            :this()
        {
            DataMapper.Map<Subscription, BillingSubscriptionData>(data, this);
        }
    }
}
