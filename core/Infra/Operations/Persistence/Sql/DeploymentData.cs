/*
 * Maps one row of the Deployments table to the IDeploymentData contract. The row holds the owner,
 * the target resource, the template and input JSON, the status, the timing and the related
 * operations. Status is kept both as an enum and as the StatusString column, and each setter
 * updates the other's backing field. Input parameters stay as raw JSON text until read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.Infra.Operations.Persistence.Sql
{
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.Helpers;

    [Table("Deployments")]
    public class DeploymentData : IDeploymentData
    {
        /// <summary>
        /// Date fields start at SqlDateTime.MinValue because DateTime's default is earlier than a
        /// SQL Server datetime column accepts, so saving an untouched entity would fail; status
        /// starts as Ready.
        /// </summary>
        public DeploymentData()
        {
            CreatedOn = SqlDateTime.MinValue.Value;
            StartTime = SqlDateTime.MinValue.Value;
            CompletedTime = SqlDateTime.MinValue.Value;
            Status = OperationExecutionStatus.Ready;
        }

        /// <summary>
        /// Chaining to the parameterless constructor sets those defaults first, so any field
        /// DataMapper leaves untouched keeps them.
        /// </summary>
        public DeploymentData(IDeploymentData data) : this()
        {
            DataMapper.Map(data, this);
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public long DeploymentId { get; set; }

        [MaxLength(128)]
        public string DeploymentName { get; set; }

        [MaxLength(128)]
        public string OwnerId { get; set; }

        [MaxLength(128)]
        public string OwnerEmailId { get; set; }

        /// <summary>
        /// ResourceId and ResourceType form one composite, non-unique index with ResourceId as its
        /// first column.
        /// </summary>
        [Index("IX_ResourceId_ResourceType", 1, IsUnique = false), MaxLength(128)]
        public string ResourceId { get; set; }

        [Index("IX_ResourceId_ResourceType", 2, IsUnique = false), MaxLength(128)]
        public string ResourceType { get; set; }

        [MaxLength(128)]
        public string ResourceName { get; set; }

        [MaxLength]
        public string OperationTemplateJson { get; set; }

        [MaxLength]
        public string InputParametersJson { get; set; }

        /// <summary>
        /// Serialize only when setting value. 
        /// </summary>
        [NotMapped]
        public JsonParameters InputParameters
        {
            // Each read builds a new wrapper from the stored text, so edits to the returned object
            // are lost unless it is assigned back; assigning null leaves the JSON as it was.
            get { return new JsonParameters(InputParametersJson); }
            set
            {
                if (value != null)
                    InputParametersJson = value.ToString();
            }
        }

        [MaxLength(50)]
        [Column("StatusString")]
        public string StatusString
        {
            get { return _StatusString ?? Status.ToString(); }
            // Null or empty input is ignored; otherwise the text is parsed into Status, whose
            // setter stores its own ToString form, and the raw text then overwrites that, so
            // StatusString reads back exactly what was written.
            private set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Status = value.ParseEnum<OperationExecutionStatus>();
                    _StatusString = value;
                }
            }
        }
        private string _StatusString;

        public OperationExecutionStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                _StatusString = value.ToString();
            }
        }
        OperationExecutionStatus _status;

        public string Message { get; set; }

        public string Exception { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime CompletedTime { get; set; }

        public string AssignedAgentId { get; set; }

        /// <summary>
        /// Navigation property for operations.
        /// </summary>
        [InverseProperty("Deployment")]
        public virtual IList<OperationData> Operations { get; set; }

        /// <summary>
        /// Database-maintained row version used as a concurrency token, so an update based on a
        /// stale read is rejected.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
