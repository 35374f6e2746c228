/*
 * Maps the DeploymentTriggers table, linking a deployment id to a billing event through EventId.
 * The parameterless constructor stamps CreatedTime with the current UTC time. The copy constructor
 * takes all values from the source via DataMapper instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("DeploymentTriggers")]
    public class DeploymentTriggerData : IDeploymentTriggerData
    {
        #region Constructor / Destructor

        public DeploymentTriggerData()
        {
            this.CreatedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Skips the parameterless constructor, so CreatedTime is not stamped here and stays as the
        /// mapping leaves it.
        /// </summary>
        public DeploymentTriggerData(IDeploymentTriggerData deploymentTrigger)
        {
            DataMapper.Map<IDeploymentTriggerData, DeploymentTriggerData>(deploymentTrigger, this);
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

        ///<summary>
        ///Used to Join with EventId in BillingEvents table
        ///</summary>
        public long EventId
        {
            get;
            set;
        }

        public long DeploymentId
        {
            get;
            set;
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
        /// Navigation to the billing event, keyed by EventId and excluded from JSON. It is typed as
        /// the interface rather than as BillingEventData.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("EventId")]
        public virtual IBillingEventData EventData
        {
            get;
            set;
        }

        #endregion
    }
}
