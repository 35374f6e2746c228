/*
 * Holds one queued outgoing email as a plain property bag: sender and recipient fields, subject,
 * body and content type, an optional attachment blob with its file name, and a dispatch status
 * with timestamps and error text. It implements two queue interfaces, so email-dispatch and
 * notification-queue code can use the same object.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.Email
{
    public class EmailDispatchQueueItem : IEmailDispatchQueueData, INotificationQueueInfo
    {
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

        public EmailDispatchStatusEnum Status { get; set; }

        /// <summary>
        /// StatusString is a separate auto-property, so nothing here keeps it in step with Status.
        /// </summary>
        public string StatusString { get; set; }

        public DateTime CreatedTimestamp { get; set; }

        public DateTime? DispatchTimestamp { get; set; }

        public DateTime? LastUpdatedTimestamp { get; set; }
    }
}
