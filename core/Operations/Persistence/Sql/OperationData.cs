namespace SelbeLix.Operations.Persistence.Sql
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using System.Data.SqlTypes;

	using SelbeLix.Operations;
	using SelbeLix.Operations.Common;

	/// <summary>
	/// Represents data of an operation being executed by an Operation Provider
	/// </summary>
	[Table("Operations")]
	public class OperationData : IOperationData, IOperationMetadata, IOperationExecutionData, IOperationResult
	{
		private OperationExecutionStatus _executionStatus;
		private string _ExecutionStatusString;
		private string _ResultStatusString;
		private OperationResultStatus _resultStatus;

		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public long OperationId
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the URL-friendly, supported, operation name which is assigned to an operation provider
		/// </summary>
		[MaxLength(128)]
		public string OperationName
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the user-friendly operation label (e.g. display name) 
		/// </summary>
		[MaxLength(512)]
		public string OperationLabel
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the user-friendly description of the operation
		/// </summary>
		[MaxLength(2048)]
		public string OperationDesc
		{
			get; set;
		}

		/// <summary>
		/// The ordinal position of this operation in a set of (child) operations that are part of a parent operation.
		/// </summary>
		public int Order
		{
			get; set;
		}

		/// <summary>
		/// Indicates the ID of the parent deployment to which this operation belongs to.
		/// </summary>
		public long DeploymentId
		{
			get; set;
		}

		[ForeignKey("DeploymentId")]
		public virtual DeploymentData Deployment { get; set; }

		/// <summary>
		/// Indicates the identifier of the operation to which this (child) operation belongs to.
		/// </summary>
		public long? ParentOperationId
		{
			get; set;
		}

		/// <summary>
		/// Self reference that forms the operation tree; null ParentOperationId marks a top-level
		/// operation.
		/// </summary>
		[ForeignKey("ParentOperationId")]
		public virtual OperationData ParentOperation { get; set; }

		/// <summary>
		/// Pairs with ParentOperation so that Entity Framework maps one relationship instead of
		/// two.
		/// </summary>
		[InverseProperty("ParentOperation")]
		public virtual ICollection<OperationData> ChildOperations { get; set; }

		/// <summary>
		/// Gets or sets the unique name that relates to an operation provider in the deployment orchestrator 
		/// </summary>
		[MaxLength(1000)]
		public string OperationProviderName
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the identifier of the agent that is assigned to process this in progress operation. 
		/// If AssignedAgentId is null, then it indicates there is no agent assigned and can be picked up by any agent. 
		/// If AssignedAgentId has some value, then it indicates that it can be taken up only by the agent with that Id.
		/// </summary>
		public string AssignedAgentId
		{
			get; set;
		}

		/// <summary>
		/// Represents input parameters as an JSON object and is used for serialization and deserialization
		/// </summary>
		[MaxLength]
		public string InputParametersJson
		{
			get; set;
		}

		public DateTime CreatedOn
		{
			get; set;
		}

		public DateTime LastOperationTime
		{
			get; set;
		}

		public string LastOperationMessage
		{
			get; set;
		}

		public long LastOperationId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a JSON object that represents key/value pair of parameters that are passed to this operation.
		/// </summary>
		[NotMapped]
		public JsonParameters InputParameters
		{
			get
			{
				return new JsonParameters(this.InputParametersJson);
			}
			set
			{
				if (value != null)
				{
					// Null assignments are ignored, so existing JSON is kept.
					this.InputParametersJson = value.ToString();
				}
			}
		}

		public string HostOutput
		{
			get;
			set;
		}

		/// <summary>
		/// Creates the instance with default properties
		/// </summary>
		public OperationData()
		{
            // Each DateTime starts at the SQL minimum; DateTime.MinValue would fall outside the
            // SQL datetime range and fail on save.
            CreatedOn = SqlDateTime.MinValue.Value;
			LastOperationTime = SqlDateTime.MinValue.Value;
			StartTime = SqlDateTime.MinValue.Value;
			CompletedTime = SqlDateTime.MinValue.Value;
			ResultTimestamp = SqlDateTime.MinValue.Value;
			// New operations default to three retries; the mapping constructor below can overwrite
			// this.
			MaxRetryAttempts = 3;
		}

		/// <summary>
		/// Creates the instance by cloning data from the given <paramref name="data"/>
		/// </summary>
		public OperationData(IOperationData data) : this()
		{
			// Chained to the default constructor, so defaults such as MaxRetryAttempts stay when
			// the mapper leaves a member unset.
			DataMapper.Map(data, this);
		}

		/// <summary>
		/// Gets or sets the execution status of the operation
		/// </summary>
		public OperationExecutionStatus ExecutionStatus
		{
			get
			{
				return _executionStatus;
			}
			set
			{
				_executionStatus = value;
				_ExecutionStatusString = value.ToString();
			}
		}

		/// <summary>
		/// The mapped column for ExecutionStatus; both setters keep the enum and the string in
		/// step.
		/// </summary>
		[Column("ExecutionStatusString")]
		[MaxLength(50)]
		public string ExecutionStatusString
		{
			get
			{
				return this._ExecutionStatusString ?? this.ExecutionStatus.ToString();
			}
			private set
			{
				// Null or empty values coming from the database are skipped, leaving the enum at
				// its default.
				if (!string.IsNullOrEmpty(value))
				{
					this.ExecutionStatus = value.ParseEnum<OperationExecutionStatus>();
					this._ExecutionStatusString = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the timeout for this operation in seconds.
		/// </summary>
		public int TimeoutSeconds
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the UTC time when the operation has been started
		/// </summary>
		public DateTime StartTime
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the UTC time when the operation completed
		/// </summary>
		public DateTime CompletedTime
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the operation execution state data used for tracking the asynchronous operation execution.
		/// </summary>
		[MaxLength]
		public string AsyncStateJson
		{
			get;
			set;
		}

		/// <summary>
		/// Not mapped; it reads and writes the same storage as AsyncStateJson, so only one column
		/// exists.
		/// </summary>
		[NotMapped]
		public string AsyncState
		{
			get
			{
				return this.AsyncStateJson;
			}
			set
			{
				this.AsyncStateJson = value;
			}
		}


		/// <summary>
		/// Gets or sets the exception message description occurred during deployment.
		/// A null value represents no exception has occurred.
		/// </summary>
		public string ResultException
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the current message/status description about the operation result
		/// </summary>
		public string ResultMessage
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the data produced as a result of executing this operation
		/// </summary>
		[MaxLength]
		public string ResultDataJson
		{
			get; set;
		}

		/// <summary>
		/// Represents the operation result as an JSON object and is used for serialization and deserialization
		/// </summary>
		[NotMapped]
		public JsonParameters ResultData
		{
			get
			{
				// Each read parses the JSON again; edit a copy and assign it back to persist the
				// changes.
				return new JsonParameters(this.ResultDataJson);
			}
			set
			{
				if (value != null)
				{
					this.ResultDataJson = value.ToString();
				}
			}
		}

		/// <summary>
		/// Gets or sets the percent completed value (between 0 and 100)
		/// </summary>
		public double PercentComplete
		{
			get; set;
		}

		[Column("ResultStatusString")]
		[MaxLength(50)]
		public string ResultStatusString
		{
			get
			{
				return this._ResultStatusString ?? this.ResultStatus.ToString();
			}
			private set
			{
				// Empty column values leave ResultStatus at its default rather than failing to
				// parse.
				if (!string.IsNullOrEmpty(value))
				{
					this.ResultStatus = value.ParseEnum<OperationResultStatus>();
					this._ResultStatusString = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the result status of the operation
		/// </summary>
		public OperationResultStatus ResultStatus
		{
			get
			{
				return _resultStatus;
			}
			set
			{
				_resultStatus = value;
				_ResultStatusString = value.ToString();
			}
		}

		/// <summary>
		/// Indicates the timestamp when the <see cref="ResultStatus"/> has been last updated.
		/// </summary>
		public DateTime ResultTimestamp
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the maximum number of times that the operation executor 
		/// can retry the operation if the operation fails.
		/// </summary>
		public int MaxRetryAttempts { get; set; }

		/// <summary>
		/// Indicates the number of times this operation has been retried.
		/// </summary>
		public int RetryCount { get; set; }

		/// <summary>
		/// Gets or sets the binary data (or RowVersion) used as concurrency marker for the data.
		/// </summary>
		[Timestamp]
		public byte[] RowVersion
		{
			get; set;
		}

		public bool IsSkip
		{
			get; set;
		}

		public IEnumerable<IOperationData> GetChildOperations()
		{
			// Returns the lazily loaded navigation collection, which may be null if it was never
			// loaded or initialized.
			return ChildOperations;
		}
	}
}
