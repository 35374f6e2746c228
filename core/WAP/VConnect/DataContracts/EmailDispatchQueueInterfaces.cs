/*
 * Declares the send states of a queued e-mail and the contract for one. INotificationQueueInfo
 * holds its addresses, body, one attachment payload with its file name, status, error text and
 * timestamps. IEmailDispatchQueueData adds a stored Id and a read-only status string.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Send state of a queued e-mail.
    /// </summary>
    public enum EmailDispatchStatusEnum
    {
        /// <summary>
        /// WaitingToSend is 0, so a Status that is never set reads as WaitingToSend.
        /// </summary>
        WaitingToSend = 0,
        Dispatched = 1,
        Error = 2,
    }

    /// <summary>
    /// A queued e-mail's content and send state.
    /// </summary>
    public interface INotificationQueueInfo
    {
        string From { get; set; }
        string To { get; set; }
        string AdditionalTos { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        string ReplyTo { get; set; }
        string Subject { get; set; }
        string EmailBody { get; set; }
        string ContentType { get; set; }
        string DispatchErrorMessage { get; set; }
        byte[] Attachments { get; set; }
        string AttachmentsFileName { get; set; }
        EmailDispatchStatusEnum Status { get; set; }
        DateTime CreatedTimestamp { get; set; }
        DateTime? DispatchTimestamp { get; set; }
        DateTime? LastUpdatedTimestamp { get; set; }
    }

    /// <summary>
    /// A stored queued e-mail.
    /// </summary>
    public interface IEmailDispatchQueueData : INotificationQueueInfo
    {
        long Id { get; set; }
        /// <summary>
        /// StatusString has only a getter, so callers cannot set it through this contract.
        /// </summary>
        string StatusString { get; }
    }
}
