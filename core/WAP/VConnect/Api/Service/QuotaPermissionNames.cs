namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Tenant operations a quota plan allows when it stores none (QuotasService).
    /// </summary>
    public static class PermissionName
    {
        public const string WindowsVM = "WindowsVM";
        public const string LinuxVM = "LinuxVM";
        public const string VirtualMachine = "VirtualMachine";
        public const string Disk = "Disk";
        public const string IP = "IP";
        public const string Subnet = "Subnet";
        public const string VNet = "VNet";
    }

    /// <summary>
    /// Azure quota settings every merged plan carries, with their defaults added by QuotasService.
    /// </summary>
    public static class AzurePropertyKeys
    {
        public const string StorageQuotaInGB = "StorageQuotaInGB";
        public const string AzureVMDiskDefaultSizeInGB = "AzureVMDiskDefaultSizeInGB";
        public const string AzureMaxIPCount = "AzureMaxIPCount";
        public const string AzureMaxVNetCount = "AzureMaxVNetCount";
        public const string AzureMaxSubnetCount = "AzureMaxSubnetCount";
    }
}
