/*
 * Maps one queued email to a row of the EmailDispatchQueue table through data annotations, with Id
 * generated by the database. Status is stored as text through StatusString, which reads from and
 * parses back into the Status enum. The copying constructor runs the default constructor first, so
 * the CreatedTimestamp default is set before DataMapper.Map runs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data
{
    [Table("EmailDispatchQueue")]
    public class EmailDispatchQueueData : IEmailDispatchQueueData, INotificationQueueInfo
    {
        [MaxLength(254)]
        public string From { get; set; }
        [MaxLength(254)]
        public string To { get; set; }
        public string AdditionalTos { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        public string ReplyTo { get; set; }
        [MaxLength(1000)]
        public string Subject { get; set; }
        public string EmailBody { get; set; }
        public string ContentType { get; set; }
        public string DispatchErrorMessage { get; set; }
        public byte[] Attachments { get; set; }
        public string AttachmentsFileName { get; set; }

        public EmailDispatchStatusEnum Status { get; set; }

        [Column("StatusString")]
        [MaxLength(50)]
        public string StatusString
        {
            // The column holds the enum member's name, for example a value of Status becomes its
            // identifier text.
            get { return this.Status.ToString(); }

            // The setter is private, so only the persistence layer or this class sets it; a null
            // or empty value leaves Status as it was.
            private set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.Status = EnumExtensions.ParseEnum<EmailDispatchStatusEnum>(value);
                }
            }
        }

        public DateTime CreatedTimestamp { get; set; }

        public DateTime? DispatchTimestamp { get; set; }

        public DateTime? LastUpdatedTimestamp { get; set; }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public EmailDispatchQueueData()
        {
            // A default DateTime is earlier than the SQL datetime range, so the creation time
            // starts at the lowest value that type can store.
            CreatedTimestamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public EmailDispatchQueueData(IEmailDispatchQueueData data)
            : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
