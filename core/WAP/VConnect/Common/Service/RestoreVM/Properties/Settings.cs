namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM.Properties
{
    /// <summary>
    /// Settings read by BackupJobHelper: the custom property names of a VMware VM's
    /// infrastructure path and folder, and the licence feature of Veeam backups.
    /// </summary>
    public sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string InfrastructurePathVMwareProperty { get { return "InfrastructurePath"; } }
        public string InfrastructureFolderNameProperty { get { return "InfrastructureFolderName"; } }
        public string VeeamBackupEdition { get { return "VeeamBackup"; } }
    }
}
