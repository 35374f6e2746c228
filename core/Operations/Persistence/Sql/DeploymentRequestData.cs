/*
 * Maps a deployment request to the DeploymentRequests table, holding status and request type both
 * as enums for code and as strings for storage. The setters keep each enum and its string in step.
 * A request may link to one deployment through the nullable DeploymentId, and the copy constructor
 * fills a new instance from any IDeploymentRequestData.
 */
namespace SelbeLix.Operations.Persistence.Sql
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;

	using SelbeLix.Operations.Common;
	using SelbeLix.Operations.Persistence.Sql.DataModel;

	/// <summary>
	/// Represents data of a deployment request
	/// </summary>
	[Table("DeploymentRequests")]
	public class DeploymentRequestData : IDeploymentRequestData
	{
		private string _StatusString;
		private DeploymentRequestStatus _status;


		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long Id { get; set; }
		public string Name { get; set; }
		public string DeploymentTemplateJson { get; set; }
		public string SubscriptionId { get; set; }

		[Column("StatusString")]
		[MaxLength(50)]
		public string StatusString
		{
			get
			{
				return this._StatusString ?? this.Status.ToString();
			}
			// When the column is loaded, a non-empty value is parsed into Status, whose setter
			// also stores the string; null or empty leaves Status at its default.
			private set
			{
				if (!string.IsNullOrEmpty(value))
				{
					this.Status = value.ParseEnum<DeploymentRequestStatus>();
					this._StatusString = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the current status of the deployment request
		/// </summary>
		public DeploymentRequestStatus Status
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

		/// <summary>
		/// Null means no type was set; the Type getter then reports RequestType.None, so readers
		/// never get null.
		/// </summary>
		RequestType? _requestTypeValue;

		public RequestType? Type
		{
			get
			{
				return this._requestTypeValue ?? RequestType.None;
			}
			set
			{
				this._requestTypeValue = value;
			}
		}

		public string TypeString
		{
			get
			{
				return this.Type.ToString();
			}
			set
			{
				if (value == null)
				{
					return;
				}

				RequestType reqType;
				// A name that does not parse as a RequestType leaves Type unchanged instead of
				// throwing.
				if (Enum.TryParse(value, out reqType))
				{
					if (this.Type != reqType)
					{
						this.Type = reqType;
					}
				}
			}
		}

		public bool IsAutoDeployOnApproval { get; set; }
		public bool IsEncrypted { get; set; }
		public long? ResourceGroupId { get; set; }
		public string CreatedBy { get; set; }
		public DateTime CreatedDateTime { get; set; }
		public DateTime? UpdatedDateTime { get; set; }
		public string Message { get; set; }
		public string MessageDetails { get; set; }
		public long? DeploymentId { get; set; }

		[NotMapped]
		public DeploymentTemplateInfo DeploymentTemplate { get; set; } = new DeploymentTemplateInfo();

		/// <summary>
		/// Gets or sets the binary data (or RowVersion) used as concurrency marker for the data.
		/// </summary>
		[Timestamp]
		public byte[] RowVersion
		{
			get; set;
		}

		/// <summary>
		/// DeploymentId is nullable, so a request can exist before any deployment is linked to it.
		/// </summary>
		[ForeignKey("DeploymentId")]
		public virtual DeploymentData Deployment { get; set; }

		public virtual ICollection<DeploymentRequestWorkflow> DeploymentRequestWorkflows { get; set; }

		public DeploymentRequestData()
		{

		}

		/// <summary>
		/// Runs the parameterless constructor and field initializers first, then DataMapper copies
		/// the given data over them.
		/// </summary>
		public DeploymentRequestData(IDeploymentRequestData data) : this()
		{
			DataMapper.Map(data, this);
		}
	}
}
