using System;

namespace SelbeLix.WAP.Billing.Common.Alerts
{
    // Email Dispatch Item
    public class EmailDispatchQueueItem : IEmailDispatchQueueData, INotificationQueueInfo
    {
        public long Id { get; set; }

        public string From { get; set; }

        /// <summary>
        /// DO NOT use string.Split(',') as emails may contain comma's as they are the User names
        /// use SplitItems method to retreive email id's
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// will contain email ids separated by ;
        /// </summary>
        public string AdditionalTos { get; set; }

        /// <summary>
        /// will contain email ids separated by ;
        /// </summary>
        public string CC { get; set; }

        /// <summary>
        /// will contain email ids separated by ;
        /// </summary>
        public string BCC { get; set; }

        /// <summary>
        /// will contain email ids separated by ;
        /// </summary>
        public string ReplyTo { get; set; }

        public string Subject { get; set; }

        public string EmailBody { get; set; }

        /// <summary>
        /// Free text; this class applies no check on its value.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// if there are any errors while trying to dispatch the email we ill save the error message for further review
        /// </summary>
        public string DispatchErrorMessage { get; set; }

        /// <summary>
        /// attachments if any
        /// concatenation of bytes of all attachment
        /// </summary>
        public byte[] Attachments { get; set; }

        /// <summary>
        /// attachment file names
        /// concatenation of all attachment names with a __separator string
        /// </summary>
        public string AttachmentsFileName { get; set; }

        /// <summary>
        /// Status and StatusString are separate settable properties; this class does not derive one
        /// from the other.
        /// </summary>
        public DispatchStatus Status { get; set; }

        public string StatusString { get; set; }

        public DateTime CreatedTimestamp { get; set; }

        /// <summary>
        /// DispatchTimestamp and LastUpdatedTimestamp may be null. CreatedTimestamp cannot, and
        /// reads DateTime.MinValue until assigned.
        /// </summary>
        public DateTime? DispatchTimestamp { get; set; }

        public DateTime? LastUpdatedTimestamp { get; set; }
    }
}
