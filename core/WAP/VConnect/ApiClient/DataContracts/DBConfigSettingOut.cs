/*
 * Reports a database configuration result: the connection target (server, database, user or
 * integrated security), whether configuration succeeded with its error message and update time,
 * and separate success flags for additional and SMTP settings alongside the
 * AdditionalConfigSettingsOut payload.
 */
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class DBConfigSettingOut
    {
        public String Name { get; set; }
        public String ServerName { get; set; }
        public String DatabaseName { get; set; }
        public String UserName { get; set; }
        public Boolean UseIntegratedSecurity { get; set; }
        public bool IsDbConfigurationSuccess { get; set; }
        public string DbConfigErrorMessage { get; set; }
        public DateTime DbConfigUpdatedTime { get; set; }
        public bool IsAdditionalSettingsSuccess { get; set; }
        public bool IsSmtpSettingsSuccess { get; set; }
        public AdditionalConfigSettingsOut AdditionalSettings { get; set; }
    }
}
