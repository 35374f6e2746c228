/*
 * Maps a queued outgoing email in EmailDispatchQueue: addresses, subject, body and content type,
 * an optional attachment blob with its file name, a dispatch status with error text, and
 * timestamps for creation, dispatch and last update. Status is also written to a StatusString
 * column as its enum member name.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common;
    using Common.Alerts;
    using SelbeLix.WAP.Common;
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;

    [Table("EmailDispatchQueue")]
    public partial class EmailDispatchQueueData : IEmailDispatchQueueData, INotificationQueueInfo
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string AdditionalTos { get; set; }

        public string CC { get; set; }

        public string BCC { get; set; }

        public string ReplyTo { get; set; }

        public string Subject { get; set; }

        public string EmailBody { get; set; }

        public string ContentType { get; set; }

        public string DispatchErrorMessage { get; set; }

        public byte[] Attachments { get; set; }

        public string AttachmentsFileName { get; set; }

        public DispatchStatus Status { get; set; }

        /// <summary>
        /// Reading gives the enum member name. Writing a non-empty name parses it back into Status,
        /// and null or empty text leaves Status unchanged. The private setter makes callers set
        /// Status directly, while loading a row can still restore it from the stored text.
        /// </summary>
        [Column("StatusString")]
        [MaxLength(50)]
        public string StatusString 
        {
            get { return this.Status.ToString(); }
            private set { if (!String.IsNullOrEmpty(value)) { this.Status = EnumExtensions.ParseEnum<DispatchStatus>(value); } }
        }

        public DateTime CreatedTimestamp { get; set; }

        public DateTime? DispatchTimestamp { get; set; }

        public DateTime? LastUpdatedTimestamp { get; set; }

        public EmailDispatchQueueData()
        {
            this.CreatedTimestamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public EmailDispatchQueueData(IEmailDispatchQueueData data)
            : this()
        {
            DataMapper.Map<IEmailDispatchQueueData, EmailDispatchQueueData>(data, this);
        }
    }
}
