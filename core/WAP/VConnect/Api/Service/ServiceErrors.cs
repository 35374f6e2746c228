namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Error messages of the VM disk service (VirtualMachineDisksService).
    /// </summary>
    internal static class ServiceErrors
    {
        /// <summary>{0}: the disk operation, {1}: the quota message.</summary>
        public const string DataUsage = "The disk operation {0} exceeds the subscription quota: {1}";
    }
}
