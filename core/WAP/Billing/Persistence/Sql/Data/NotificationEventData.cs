/*
 * Maps a notification event to NotificationEvents: the user and subscription it concerns, title,
 * description, email and SMS text, a level, a trigger, a reference id, who raised it and whether
 * it was dismissed. UserId and SubscriptionID each carry a non-unique index, for lookups by
 * either.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using Common;
    using Common.Alerts;
    using SelbeLix.WAP.Common;
    using System.ComponentModel.DataAnnotations;

    [Table("NotificationEvents")]
    public partial class NotificationEventData : INotificationEventData, INotificationEvent
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [MaxLength(400)]
        [Index("IX_UserId", IsUnique=false)]
        public string UserId { get; set; }

        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionID { get; set; }

        public DateTime Timestamp { get; set; }

        [MaxLength(128)]
        public string Title { get; set; }

        public string Description { get; set; }

        [MaxLength]
        public string EmailBody { get; set; }

        public string SMSText { get; set; }

        public NotificationLevel Level { get; set; }

        /// <summary>
        /// Stores Level by enum member name. Reading a row with non-empty text parses it back, and
        /// empty or null text leaves Level as it was. The setter is private, so callers change
        /// Level directly.
        /// </summary>
        [Column("LevelString")]
        [MaxLength(50)]
        public string LevelString 
        {
            get { return this.Level.ToString(); }
            private set 
            {
                if (!String.IsNullOrEmpty(value))
                {
                    this.Level = EnumExtensions.ParseEnum<NotificationLevel>(value);
                }
            }
        }

        public string ReferenceId { get; set; }

        public NotificationTrigger Trigger { get; set; }

        public string TriggeredBy { get; set; }

        public bool IsDismissed { get; set; }

        public NotificationEventData()
        {
            // Timestamp starts at the earliest SQL Server datetime value, since DateTime's default
            // cannot be stored in that column.
            this.Timestamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public NotificationEventData(INotificationEventData data)
            : this()
        {
            DataMapper.Map<INotificationEventData, NotificationEventData>(data, this);
        }
    }
}
