/*
 * Maps one row of the Operations table, a single step tied to a deployment through DeploymentId.
 * It holds metadata and order, execution status, input JSON, async state carried between calls,
 * timing, result and retry counters. Each of the two status enums is mirrored by a string column,
 * and both setters keep the shared backing string current whichever side is written. Input and
 * result parameters are stored as JSON text and wrapped in a new JsonParameters object on every
 * read. RowVersion acts as the concurrency token.
 */
namespace SelbeLix.Infra.Operations.Persistence.Sql
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.SqlTypes;
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.Helpers;

    [Table("Operations")]
    public class OperationData : IOperationData
    {
        /// <summary>
        /// Date fields start at SqlDateTime.MinValue so an unsaved operation's dates fit a SQL
        /// Server datetime column; three retry attempts are allowed by default, while
        /// TimeoutSeconds, RetryCount and both statuses keep their type defaults.
        /// </summary>
        public OperationData() 
        {
            CreatedOn = SqlDateTime.MinValue.Value;
            LastOperationTime = SqlDateTime.MinValue.Value;
            StartTime = SqlDateTime.MinValue.Value;
            CompletedTime = SqlDateTime.MinValue.Value;
            ResultTimestamp = SqlDateTime.MinValue.Value;
            MaxRetryAttempts = 3;
        }

        /// <summary>
        /// The defaults above are applied before DataMapper copies from the source, so they survive
        /// for anything it does not set.
        /// </summary>
        public OperationData(IOperationData data) : this()
        {
            DataMapper.Map(data, this);
        }

        #region IOperationMetadata Members

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public long OperationId { get; set; }

        [MaxLength(2048)]
        public string OperationName { get; set; }

        [MaxLength(2048)]
        public string OperationLabel { get; set; }

        [MaxLength(2048)]
        public string OperationDesc { get; set; }

        public int Order { get; set; }

        #endregion IOperationMetadata Members

        /// <summary>
        /// Foreign key column named by the ForeignKey attribute on Deployment below, pairing this
        /// row with DeploymentData.DeploymentId.
        /// </summary>
        public long DeploymentId { get; set; }

        [ForeignKey("DeploymentId")]
        public virtual DeploymentData Deployment { get; set; }

        /// <summary>
        /// Setting the enum also rewrites the string behind ExecutionStatusString, so a later save
        /// writes the new status.
        /// </summary>
        public OperationExecutionStatus ExecutionStatus
        {
            get { return _executionStatus; }
            set
            {
                _executionStatus = value;
                _ExecutionStatusString = value.ToString();
            }
        }
        OperationExecutionStatus _executionStatus;

        [MaxLength(50)]
        [Column("ExecutionStatusString")]
        public string ExecutionStatusString
        {
            get { return _ExecutionStatusString ?? ExecutionStatus.ToString(); }
            // Blank values are skipped; otherwise the text is parsed into ExecutionStatus and then
            // kept verbatim, replacing the ToString form that setter produced, so reading
            // ExecutionStatusString returns the same text that was assigned.
            private set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    ExecutionStatus = value.ParseEnum<OperationExecutionStatus>();
                    _ExecutionStatusString = value;
                }
            }
        }
        private string _ExecutionStatusString;

        [MaxLength(1000)]
        public string OperationProviderName { get; set; }

        public string AssignedAgentId { get; set; }

        #region input

        /// <summary>
        /// SQL Server has 2Gb max length for varchar and nvarchar, 
        /// See http://msdn.microsoft.com/en-us/library/ms176089.aspx
        /// </summary>
        [MaxLength]
        public string InputParametersJson { get; set; }

        /// <summary>
        /// Serialize only when setting value.
        /// </summary>
        [NotMapped]
        public JsonParameters InputParameters
        {
            // A fresh wrapper is built from InputParametersJson on each read, so edits to it must
            // be reassigned; a null assignment keeps the current JSON.
            get { return new JsonParameters(InputParametersJson); }
            set
            {
                if (value != null)
                    InputParametersJson = value.ToString();
            }
        }

        #endregion input

        #region runtime

        public DateTime CreatedOn { get; set; }

        public DateTime LastOperationTime { get; set; }

        public string LastOperationMessage { get; set; }

        public long LastOperationId { get; set; }

        #endregion runtime

        #region execution

        public int TimeoutSeconds { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime CompletedTime { get; set; }

        /// <summary>
        /// Generic context passing structure across initiate -> [poll -> registerprogress => continue] begin/on/end methods. 
        /// This represents result of operation that is common across all methods and across time.
        /// </summary>
        [MaxLength]
        public string AsyncStateJson { get; set; }

        /// <summary>
        /// This property will be saved as AsyncStateJson for data operation persistence (serialization-deserialization).
        /// </summary>
        [NotMapped]
        public string AsyncState
        {
            // AsyncState performs no conversion; it reads and writes AsyncStateJson, which is the
            // only column holding this state.
            get
            {
                return AsyncStateJson;
            }
            set
            {
                AsyncStateJson = value;
            }
        }
        #endregion execution

        #region outcome

        /// <summary>
        /// Writing ResultStatus refreshes the ResultStatusString backing field, the same pairing
        /// used for ExecutionStatus.
        /// </summary>
        public OperationResultStatus ResultStatus
        {
            get { return _resultStatus; }
            set
            {
                _resultStatus = value;
                _ResultStatusString = value.ToString();
            }
        }
        OperationResultStatus _resultStatus;

        [Column("ResultStatusString"), MaxLength(50)]
        public string ResultStatusString
        {
            get { return _ResultStatusString ?? ResultStatus.ToString(); }
            // Same rule as ExecutionStatusString: blank input is ignored, and any other text sets
            // ResultStatus and is kept as given.
            private set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    ResultStatus = value.ParseEnum<OperationResultStatus>();
                    _ResultStatusString = value;
                }
            }
        }
        private string _ResultStatusString;

        public string ResultException { get; set; }

        public string ResultMessage { get; set; }

        [MaxLength]
        public string ResultDataJson { get; set; }

        /// <summary>
        /// Serialize only when setting value.
        /// </summary>
        [NotMapped]
        public JsonParameters ResultData
        {
            get
            {
                // Like InputParameters, each read returns a new wrapper over ResultDataJson, and
                // null assignments are ignored.
                return new JsonParameters(ResultDataJson);
            }
            set
            {
                if (value != null) 
                    ResultDataJson = value.ToString();
            }
        }

        /// <summary>
        /// Stored as given; this class enforces no range on the value.
        /// </summary>
        public double PercentComplete { get; set; }

        /// <summary>
        /// Timestamp to determine latest and not duplicate
        /// </summary>
        public DateTime ResultTimestamp { get; set; }

        /// <summary>
        /// Set to 3 in the constructor; this class never compares RetryCount against it.
        /// </summary>
        public int MaxRetryAttempts { get; set; }

        public int RetryCount { get; set; }

        #endregion outcome

        #region control

        /// <summary>
        /// Concurrency token that the database changes on every update of the row.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }

        public bool IsSkip { get; set; }

        #endregion control
    }
}
