/*
 * Entity Framework row linking a deployment request to a workflow instance, with an optional form
 * id and a concurrency row version.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.Operations.Persistence.Sql.DataModel
{
    [Table("DeploymentRequestWorkflows")]
    public class DeploymentRequestWorkflow
    {
        [Key, Column(Order = 0)]
        public long DeploymentRequestId { get; set; }

        /// <summary>
        /// With DeploymentRequestId this forms the composite key, so one request can hold several
        /// workflow instances.
        /// </summary>
        [Key, Column(Order = 1)]
        public Guid RequestWorkflowInstanceId { get; set; }

        [ForeignKey("DeploymentRequestId")]
        public virtual DeploymentRequestData DeploymentRequest { get; set; }

        public long? RequestFormId { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
