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
	/// Represents data of a deployment whose operations are executed by Operation Providers
	/// </summary>
	[Table("Deployments")]
	public class DeploymentData : IDeploymentData
	{
		private string _StatusString;
		private DeploymentStatus _status;

		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		[Key]
		public long DeploymentId
		{
			get; set;
		}

		[MaxLength(128)]
		public string DeploymentName { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the user initiating the deployment
		/// </summary>
		[MaxLength(128)]
		public string OwnerId
		{
			get; set;
		}

		[MaxLength(128)]
		public string OwnerEmailId { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the resource that is associated with the in progress deployment.
		/// </summary>
		[MaxLength(128)]
		[Index("IX_ResourceId_ResourceType", 1, IsUnique = false)]
		public string ResourceId
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the type of resource that is associated with the in progress deployment.
		/// </summary>
		[MaxLength(128)]
		[Index("IX_ResourceId_ResourceType", 2, IsUnique = false)]
		public string ResourceType
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the friendly resource name that is associated with the in progress deployment.
		/// </summary>
		[MaxLength(128)]
		public string ResourceName
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the operation template as JSON string
		/// </summary>
		[MaxLength]
		public string OperationTemplateJson { get; set; }

		/// <summary>
		/// Represents input parameters as an JSON object and is used for serialization and deserialization
		/// </summary>
		[MaxLength]
		public string InputParametersJson
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets a JSON object that represents key/value pair of parameters that are passed to this operation.
		/// </summary>
		[NotMapped]
		public JsonParameters InputParameters
		{
			get
			{
				// A new JsonParameters is built on every read, so changes made to the returned
				// object are lost unless it is assigned back.
				return new JsonParameters(this.InputParametersJson);
			}
			set
			{
				// Assigning null is ignored and leaves the stored JSON unchanged; there is no way
				// to clear it through this property.
				if (value != null)
				{
					this.InputParametersJson = value.ToString();
				}
			}
		}

		/// <summary>
		/// Creates the instance with default properties
		/// </summary>
		public DeploymentData()
		{
            // SQL Server datetime columns reject dates before 1753-01-01, so unset times start at
            // SqlDateTime.MinValue rather than DateTime.MinValue, which would fail on save.
            CreatedOn = SqlDateTime.MinValue.Value;
			StartTime = SqlDateTime.MinValue.Value;
			CompletedTime = SqlDateTime.MinValue.Value;
			// Setting Status through its setter also fills the backing status string, so a new
			// entity saves "NotStarted" instead of a null column.
			Status = DeploymentStatus.Created;
		}

		/// <summary>
		/// Creates the instance by cloning data from the given <paramref name="data"/>
		/// </summary>
		public DeploymentData(IDeploymentData data) : this()
		{
			// Runs after the default constructor, so any value the mapper does not set keeps the
			// defaults above.
			DataMapper.Map(data, this);
		}

		/// <summary>
		/// This string is the mapped column that holds the status; Status itself has no column
		/// attribute and is kept in step through both setters.
		/// </summary>
		[Column("StatusString")]
		[MaxLength(50)]
		public string StatusString
		{
			get
			{
				return this._StatusString ?? this.Status.ToString();
			}
			// Entity Framework calls this private setter when it loads a row. Null or empty values
			// are skipped, so the status keeps its default.
			private set
			{
				if (!string.IsNullOrEmpty(value))
				{
					// An unknown string is passed to ParseEnum; what happens then depends on that
					// helper.
					this.Status = value.ParseEnum<DeploymentStatus>();
					this._StatusString = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the current status of the deployment
		/// </summary>
		public DeploymentStatus Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
				_StatusString = value.ToString();
			}
		}


		public bool IsSecureParamsEncrypted
		{
			get; set;
		}

		public string Message
		{
			get; set;
		}

		public string Exception
		{
			get; set;
		}

        /// <summary>
        /// Gets or sets the UTC time when the deployment was created
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the UTC time when the deployment has been started
        /// </summary>
        public DateTime StartTime
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the UTC time when the deployment completed
		/// </summary>
		public DateTime CompletedTime
		{
			get; set;
		}

		public string AssignedAgentId
		{
			get; set;
		}

		public long DeploymentRequestId
		{
			get;
			set;
		}

		[NotMapped]
		public DeploymentTemplateInfo DeploymentTemplate { get; set; } = new DeploymentTemplateInfo();

		/// <summary>
		/// Gets the list of operations associated with this deployment
		/// </summary>
		[InverseProperty("Deployment")]
		public virtual IList<OperationData> Operations
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the binary data (or RowVersion) used as concurrency marker for the data.
		/// </summary>
		[Timestamp]
		public byte[] RowVersion
		{
			get; set;
		}
	}

}
