/*
 * Holds the additional settings, passwords included, as plain properties, with
 * IsBackupFeatureDisabled derived from the two backup switches. SetProperties fills the object
 * from a string dictionary through ObjectParser.SetPropertiesFromDict and returns that call's
 * result.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// The settings of the app-settings group "AdditionalSettings" (backup server, SPF/VMM,
    /// vSphere PowerShell host, scripts folder), with the SMTP settings read beside them.
    /// </summary>
    public class AdditionalConfigSettings : IAdditionalConfigSettings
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

        /// <summary>
        /// The passwords sit here as plain strings. AdditionalConfigSettingsOut has no password
        /// properties, so CloneFrom never copies them.
        /// </summary>
        public string VSpherePowerShellPassword { get; set; }

        public string BackupPassword { get; set; }

        public string SPFServerPassword { get; set; }

        public string VMMServerPassword { get; set; }

        public string ScriptsFolder { get; set; }

        /// <summary>
        /// Backups are off when neither Hyper-V nor VMware backups are enabled.
        /// </summary>
        public bool IsBackupFeatureDisabled
        {
            // For example, Hyper-V off with VMware on gives false; the result is true only when
            // both are off.
            get { return !this.IsHyperVBackupsEnabled && !this.IsVMwareBackupsEnabled; }
        }

        public SmtpSettings SmtpSettings { get; set; }

        /// <summary>
        /// IsBackupFeatureDisabled has no setter, so no dictionary entry can set it directly; it
        /// always follows the two backup flags.
        /// </summary>
        public bool SetProperties(Dictionary<string, string> settingsIn)
        {
            return ObjectParser.SetPropertiesFromDict(this, settingsIn);
        }
    }
}
