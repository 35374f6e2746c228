/*
 * Queues an HTML email for later sending instead of sending it directly. AddEmailToQueue reads the
 * SMTP settings group "MailNotificationSettingsGroup" and, when those settings are valid, writes a
 * dispatch-queue item marked WaitingToSend with the SMTP user id as sender. SendEmail makes the
 * same call without CC or attachments.
 */
using SelbeLix.WAP.VConnect.Api.Service.Email;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using System;
using SelbeLix.WAP.VConnect.Api.DataContext;

namespace SelbeLix.WAP.VConnect.Api.Service.Email
{
    public class EmailHelper
    {
        const string ContentType = "text/html";
        public static void SendEmail(IVConnectRepository context, string to, string subject, string body)
        {
            AddEmailToQueue(context, to, subject, body);
        }
        
        public static void AddEmailToQueue(IVConnectRepository context, string toEmail, string subject, string body, string ccEmails = null, byte[] attachments = null, string fileName = null)
        {
            SmtpSettings smtpSettings = context.GetSmtpAppSettings("MailNotificationSettingsGroup");
            // With invalid settings the email is dropped without any error, and nothing is queued.
            if(!smtpSettings.IsSettingsValid)
            {
                return;
            }

            // The cast requires context to be a VConnectDataContext; any other IVConnectRepository
            // implementation throws InvalidCastException here.
            EmailDispatcherRepository emailDispatcherRepository = new EmailDispatcherRepository((VConnectDataContext)context);
            emailDispatcherRepository.AddItemToEmailDispatchQueue(new EmailDispatchQueueItem()
            {
                From = smtpSettings.SMTPUserId,
                To = toEmail,
                CC = ccEmails,
                EmailBody = body,
                Subject = subject,
                ContentType = ContentType,
                Attachments = attachments,
                AttachmentsFileName = fileName,
                Status = EmailDispatchStatusEnum.WaitingToSend,
                CreatedTimestamp = DateTime.UtcNow
            });
        }
    }

}
