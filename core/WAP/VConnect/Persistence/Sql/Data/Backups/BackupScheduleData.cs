/*
 * Entity row for a backup schedule in the BackupSchedules table, keyed by a database-generated Id
 * and linked to its subscription through SubscriptionId. The operation status is held in two
 * forms, the Status enum and the StatusString text, which share backing fields so that setting
 * either one updates the other.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.UserGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Backups
{
    [Table("BackupSchedules")]
    public class BackupScheduleData : IBackupScheduleInfo
    {
        private ResourceConfigOperationStatus _status;
        private string _StatusString;

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public string JobId { get; set; }
        public int ConnectionId { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }
        [MaxLength(128)]
        public string ScheduleName { get; set; }

        [MaxLength(30)]
        public string Type { get; set; }

        [MaxLength(30)]
        public string VMPlatform { get; set; }
        /// <summary>
        /// Assigning the enum also rewrites the text field with the enum's name, so a change made
        /// in code carries over to StatusString.
        /// </summary>
        public ResourceConfigOperationStatus Status { get { return _status; } set { _status = value; _StatusString = value.ToString(); } }

        [MaxLength(50)]
        public string StatusString
        {
            // Falls back to the enum's name when no text has been stored yet, for example on a new
            // row whose Status was never assigned.
            get { return _StatusString ?? Status.ToString(); }
            private set
            {
                // Null or empty text from the database is ignored, so Status and the text keep
                // their current values.
                if (!string.IsNullOrEmpty(value))
                {
                    Status = value.ParseEnum<ResourceConfigOperationStatus>();
                    // Runs after the Status assignment, which has just written the enum's name, so
                    // the exact stored text is kept instead.
                    _StatusString = value;
                }
            }
        }

        [MaxLength(128)]
        public string SubscriptionId { get; set; }

        [ForeignKey("SubscriptionId")]
        public virtual SelbeLix.WAP.VConnect.Api.Data.SubscriptionData Subscription
        {
            get;
            set;
        }
        public DateTime CreatedTime { get; set; }
        [MaxLength(128)]
        public string ScheduleId { get; set; }
        [MaxLength(128)]
        public string Resources { get; set; }

        public BackupScheduleData()
        {

        }

        /// <summary>
        /// Fills the schedule from another backup schedule's fields.
        /// </summary>
        public BackupScheduleData(IBackupScheduleInfo data)
        {
            DataMapper.Map(data, this);
        }
    }
}
