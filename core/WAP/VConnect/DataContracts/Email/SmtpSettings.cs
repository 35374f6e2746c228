/*
 * Carries SMTP server settings in two shapes. SmtpSettingsOut has no password field. SmtpSettings
 * has one, can fill itself from a string dictionary, and can report whether enough is set to
 * connect.
 */
using SelbeLix.WAP.Common;
using System.Collections.Generic;
using System.Net.Mail;

namespace SelbeLix.WAP.VConnect.DataContracts.Email
{
    public class SmtpSettingsOut
    {
        public bool IsConfigureSmtpSettings { get; set; }
        public string SMTPHost { get; set; }
        public int SMTPPort { get; set; }
        public string SMTPUserId { get; set; }
        public bool SMTPIsUseSSL { get; set; }
    }

    public class SmtpSettings
    {
        public bool IsConfigureSmtpSettings { get; set; }
        public string SMTPHost { get; set; }
        public int SMTPPort { get; set; }
        public string SMTPUserId { get; set; }
        public string SMTPPassword { get; set; }
        public bool SMTPIsUseSSL { get; set; }

        /// <summary>
        /// True only when host, user id and password are non-empty and the port is non-zero; SSL
        /// and IsConfigureSmtpSettings are not checked. The empty setter discards any assignment,
        /// so a serializer writing this property changes nothing.
        /// </summary>
        public bool IsSettingsValid
        {
            get
            {
                if (string.IsNullOrEmpty(SMTPHost) || SMTPPort == 0 ||
                    string.IsNullOrEmpty(SMTPUserId) || string.IsNullOrEmpty(SMTPPassword))
                {
                    return false;
                }

                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Sets the properties from the dictionary.
        /// </summary>
        /// <param name="settingsIn">The settings in.</param>
        /// <returns></returns>
        public bool SetProperties(Dictionary<string, string> settingsIn)
        {
            // Passes this instance as the target to ObjectParser and returns that helper's bool
            // unchanged.
            return ObjectParser.SetPropertiesFromDict(this, settingsIn);
        }
    }
}
