namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// This interface defines all the applicaiton settings that
    /// can be configured for a default/master vconnector install
    /// </summary>
    public interface IAdditionalConfigSettings
    {
        /// <summary>
        /// Indicates whether the backup server connection uses SSL
        /// </summary>
        bool BackupServerIsUseSSL { get; set; }

        /// <summary>
        /// Backup server name
        /// </summary>
        string BackupServerName { get; set; }

        /// <summary>
        /// Backup server port
        /// </summary>
        int BackupServerPort { get; set; }

        /// <summary>
        /// Backup server user name
        /// </summary>
        string BackupUserName { get; set; }

        /// <summary>
        /// Indicates whether backups are enabled for HyperV
        /// </summary>
        bool IsHyperVBackupsEnabled { get; set; }

        /// <summary>
        /// Indicates whether backups are enabled for VMware
        /// </summary>
        bool IsVMwareBackupsEnabled { get; set; }

        /// <summary>
        /// Setting to configure if tenants are allowed to configure v sphere settings or not
        /// </summary>
        bool IsConfigureVSphereSettings { get; set; }

        /// <summary>
        /// SPF V2012 Server Url
        /// </summary>
        string SPFServerUrl { get; set; }

        /// <summary>
        /// SPF V2012 Server User Name
        /// </summary>
        string SPFServerUsername { get; set; }

        /// <summary>
        /// HyperV Server Name
        /// </summary>
        string VMMServerName { get; set; }

        /// <summary>
        /// HyperV Server UserName
        /// </summary>
        string VMMServerUsername { get; set; }

        /// <summary>
        /// VSphere PowerShell Power CLI Setting
        /// </summary>
        bool VSpherePowerShellIsUseSSL { get; set; }

        /// <summary>
        /// VSphere PowerShell Power CLI Setting
        /// </summary>
        string VSpherePowerShellMachineName { get; set; }

        /// <summary>
        /// VSphere PowerShell Power CLI Setting
        /// </summary>
        int VSpherePowerShellPort { get; set; }

        /// <summary>
        /// VSphere PowerShell Power CLI Setting
        /// </summary>
        string VSpherePowerShellUserName { get; set; }

        /// <summary>
        /// VSphere PowerShell Power CLI Setting
        /// </summary>
        string VSpherePowerShellPassword { get; set; }

        /// <summary>
        /// Backup Server user password
        /// </summary>
        string BackupPassword { get; set; }

        /// <summary>
        /// Server Password for SPF V2012
        /// </summary>
        string SPFServerPassword { get; set; }

        /// <summary>
        /// VM Mnager Server Password
        /// </summary>
        string VMMServerPassword { get; set; }

        /// <summary>
        /// Setting to configure if tenants are allowed to backup or not.
        /// If this is set to true, all Backup features are disabled
        /// </summary>
        bool IsBackupFeatureDisabled { get; }

        /// <summary>
        /// If set, automation scripts will be looked up for
        /// </summary>
        string ScriptsFolder { get; set; }
    }
}
