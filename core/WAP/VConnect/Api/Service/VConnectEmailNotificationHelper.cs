/*
 * Sends one queued email over SMTP. The constructor builds one SmtpClient from the host, port, SSL
 * flag and user credentials, and every send on the instance reuses it. SendMailNotification turns
 * a queue item into a MailMessage, adds extra To and CC addresses from comma-separated strings and
 * an optional attachment, then sends it synchronously.
 */
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class VConnectEmailNotificationHelper
    {
        private SmtpSettings smtpSettings;
        private SmtpClient smtpClient;
        private string smtpUserName;
        private string smtpPassword;

        public VConnectEmailNotificationHelper(SmtpSettings smtpSettings)
        {
            this.smtpSettings = smtpSettings;
            this.smtpUserName = smtpSettings.SMTPUserId;
            this.smtpPassword = smtpSettings.SMTPPassword;
            var credentials = new NetworkCredential(smtpUserName, smtpPassword);

            // Network delivery hands the message straight to the configured SMTP server, logging
            // in with the settings' user id and password.
            smtpClient = new SmtpClient(smtpSettings.SMTPHost, smtpSettings.SMTPPort)
            {
                Credentials = credentials,
                EnableSsl = smtpSettings.SMTPIsUseSSL,
                DeliveryMethod = SmtpDeliveryMethod.Network
            };
        }

        public void SendMailNotification(IEmailDispatchQueueData mail)
        {

            var mailMessage = new MailMessage(mail.From, mail.To, mail.Subject, body: mail.EmailBody);

            GetAdditionalTos(mail.AdditionalTos).ForEach(mailMessage.To.Add);
            GetAdditionalTos(mail.CC).ForEach(mailMessage.CC.Add);

            if (mail.Attachments != null)
            {
                // The attachment bytes are wrapped in a memory stream and always labelled
                // text/csv, whatever they hold.
                var attachment = new Attachment(new System.IO.MemoryStream(mail.Attachments), mail.AttachmentsFileName, "text/csv");
                mailMessage.Attachments.Add(attachment);
            }

            mailMessage.BodyEncoding = UTF8Encoding.UTF8;
            // The body is HTML only when ContentType is exactly "text/html" or "plain/html",
            // compared case-sensitively; any other value, including null, sends plain text.
            mailMessage.IsBodyHtml = mail.ContentType == "text/html" || mail.ContentType == "plain/html";
            mailMessage.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
            smtpClient.Send(mailMessage);

        }

        private static List<string> GetAdditionalTos(string additionalTos)
        {
            var result = new List<string>();
            if (!string.IsNullOrWhiteSpace(additionalTos))
            {
                result.AddRange(Split(additionalTos, new[] { ',' }));
            }
            return result;
        }

        private static List<string> Split(string source, char[] separators)
        {
            var result = new List<string>();

            if (source == null)
            {
                return result;
            }
            var splitIems = source.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            result.AddRange(splitIems);
            return result;
        }
    }
}
