/*
 * Each ConfigSetting holds one API key's stored settings and decides whether its database can be
 * used. IsDbSettingsValid requires a server name, a database name and no recorded configuration
 * error. AdditionalSettings opens a repository through GetDataContext only when that check passes,
 * and keeps the result until ResetAdditionalSettings clears it. GetDataContext, InitializeDatabase
 * and CreateConnectionString all hand DbSetting to VConnectRepositoryFactory.
 */
using System;
using System.Runtime.Serialization;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api
{
    /// <summary>
    /// One entry of the file store ConfigDataStore.xml: an API key (Name) with its hashed secret,
    /// the database it works on, the licence id, and the outcome of the last database
    /// configuration.
    /// </summary>
    [DataContract]
    public class ConfigSetting
    {
        /// <summary>
        /// Filled on the first successful read; null means not yet read, reset, or the settings are
        /// invalid.
        /// </summary>
        private IAdditionalConfigSettings _additionalSettings;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ApiSecret { get; set; }

        [DataMember]
        public DatabaseSetting DbSetting { get; set; }

        [DataMember]
        public DateTime DbConfigUpdatedTime { get; set; }

        [DataMember]
        public string DbConfigErrorMessage { get; set; }

        [DataMember]
        public string LicenseId { get; set; }

        /// <summary>
        /// A database is named and its last configuration recorded no error.
        /// </summary>
        public bool IsDbSettingsValid
        {
            get
            {
                return this.DbSetting != null
                    && !string.IsNullOrEmpty(this.DbSetting.ServerName)
                    && !string.IsNullOrEmpty(this.DbSetting.DatabaseName)
                    && string.IsNullOrEmpty(this.DbConfigErrorMessage);
            }
        }

        public bool IsDbConfigurationSuccess
        {
            get { return this.IsDbSettingsValid; }
        }

        /// <summary>
        /// The additional settings of this setting's database, read once until reset.
        /// </summary>
        public IAdditionalConfigSettings AdditionalSettings
        {
            get
            {
                // While the settings are invalid, no repository is opened and null is returned. A
                // null result from the repository is read again on the next get.
                if (_additionalSettings == null && this.IsDbSettingsValid)
                {
                    // The repository is disposed as soon as the additional settings have been
                    // read.
                    using (var context = this.GetDataContext())
                    {
                        _additionalSettings = context.GetAdditionalSettings();
                    }
                }
                return _additionalSettings;
            }
        }

        /// <summary>
        /// Makes the next AdditionalSettings get read the settings again from the database.
        /// </summary>
        public void ResetAdditionalSettings()
        {
            _additionalSettings = null;
        }

        public string GetDBInfo()
        {
            if (this.DbSetting == null)
            {
                return "No database is configured.";
            }

            var info = string.Format("DB Server: {0}, DB Name: {1}, Username: {2}", this.DbSetting.ServerName, this.DbSetting.DatabaseName, this.DbSetting.UserName);
            // An error message, when present, is added as a second line after the server, database
            // and user name.
            return string.IsNullOrEmpty(this.DbConfigErrorMessage) ? info : info + "\n" + this.DbConfigErrorMessage;
        }

        public IVConnectRepository GetDataContext()
        {
            // Each call creates a new repository, which the caller must dispose, as
            // AdditionalSettings does with using.
            return new VConnectRepositoryFactory(this.DbSetting).Create();
        }

        public string InitializeDatabase()
        {
            // The result string from the factory is returned unchanged.
            return new VConnectRepositoryFactory(this.DbSetting).InitializeDatabase(true);
        }

        public static string CreateConnectionString(DatabaseSetting dbSetting)
        {
            return VConnectRepositoryFactory.CreateConnectionString(dbSetting);
        }
    }
}
