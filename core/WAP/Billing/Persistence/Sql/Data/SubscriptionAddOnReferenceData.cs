/*
 * Maps a link between a billing subscription and an add-on, with the add-on instance id, the
 * acquisition time and a deleted flag with its time. SubscriptionID is the foreign key to
 * BillingSubscriptionData, whose PlanAddOnReferences collection holds these rows.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common;
    using Common.Contracts;
    using Data;
    using Microsoft.WindowsAzure.Server.Management;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Newtonsoft.Json;

    [Table("SubscriptionAddOnReferences")]
    public class SubscriptionAddOnReferenceData : IPlanAddOnReference
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string SubscriptionID { get; set; }

        public string AddOnId { get; set; }

        public DateTime? AcquisitionTime { get; set; }

        public string AddOnInstanceId { get; set; }

        [ForeignKey("SubscriptionID")]
        public virtual BillingSubscriptionData Subscription { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime DeletedTime { get; set; }

        public SubscriptionAddOnReferenceData()
        {
            // Though AcquisitionTime is nullable, it starts at the earliest SQL Server datetime
            // value, so it is null only if something sets it to null later.
            this.AcquisitionTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public SubscriptionAddOnReferenceData(Microsoft.WindowsAzure.Server.Management.PlanAddOnReference pr) 
            : this()
        {
            DataMapper.Map<Microsoft.WindowsAzure.Server.Management.PlanAddOnReference, SubscriptionAddOnReferenceData>(pr, this);
        }
    }
}
