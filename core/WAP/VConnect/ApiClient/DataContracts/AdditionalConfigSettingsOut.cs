/*
 * Gives the API a copy of the additional settings without any password. CloneFrom reads an
 * IAdditionalConfigSettings and copies every other setting into a new object.
 */
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// The additional settings as the API returns them: every setting but the passwords.
    /// </summary>
    public class AdditionalConfigSettingsOut
    {
        public bool BackupServerIsUseSSL { get; set; }

        public string BackupServerName { get; set; }

        public int BackupServerPort { get; set; }

        public string BackupUserName { get; set; }

        public bool IsHyperVBackupsEnabled { get; set; }

        public bool IsVMwareBackupsEnabled { get; set; }

        public bool IsConfigureVSphereSettings { get; set; }

        public string SPFServerUrl { get; set; }

        public string SPFServerUsername { get; set; }

        public string VMMServerName { get; set; }

        public string VMMServerUsername { get; set; }

        public bool VSpherePowerShellIsUseSSL { get; set; }

        public string VSpherePowerShellMachineName { get; set; }

        public int VSpherePowerShellPort { get; set; }

        public string VSpherePowerShellUserName { get; set; }

        public string ScriptsFolder { get; set; }

        /// <summary>
        /// A stored value here, not a computed one: it keeps whatever CloneFrom copied and doesn't
        /// follow later changes to the two backup flags.
        /// </summary>
        public bool IsBackupFeatureDisabled { get; set; }

        /// <summary>
        /// CloneFrom never sets this, so it stays null unless the caller fills it.
        /// </summary>
        public SmtpSettingsOut SmtpSettingsOut { get; set; }

        public static AdditionalConfigSettingsOut CloneFrom(IAdditionalConfigSettings settings)
        {
            // Null input gives an empty object rather than null: false flags, zero ports and null
            // strings, so callers needn't test the result for null.
            if (settings == null)
            {
                return new AdditionalConfigSettingsOut();
            }

            // A property added to both types must also be listed here, or the copy leaves it at
            // its default value.
            return new AdditionalConfigSettingsOut
            {
                BackupServerIsUseSSL = settings.BackupServerIsUseSSL,
                BackupServerName = settings.BackupServerName,
                BackupServerPort = settings.BackupServerPort,
                BackupUserName = settings.BackupUserName,
                IsHyperVBackupsEnabled = settings.IsHyperVBackupsEnabled,
                IsVMwareBackupsEnabled = settings.IsVMwareBackupsEnabled,
                IsConfigureVSphereSettings = settings.IsConfigureVSphereSettings,
                SPFServerUrl = settings.SPFServerUrl,
                SPFServerUsername = settings.SPFServerUsername,
                VMMServerName = settings.VMMServerName,
                VMMServerUsername = settings.VMMServerUsername,
                VSpherePowerShellIsUseSSL = settings.VSpherePowerShellIsUseSSL,
                VSpherePowerShellMachineName = settings.VSpherePowerShellMachineName,
                VSpherePowerShellPort = settings.VSpherePowerShellPort,
                VSpherePowerShellUserName = settings.VSpherePowerShellUserName,
                ScriptsFolder = settings.ScriptsFolder,
                IsBackupFeatureDisabled = settings.IsBackupFeatureDisabled,
            };
        }
    }
}
