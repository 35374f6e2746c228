namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Error texts of the VMM (SPF) network operations (SpfVmCloudNetworksService).
    /// </summary>
    public static class WAPOperationErrorI18n
    {
        public const string Errors_SpfNetworkCreationFailed = "The VM network could not be created or updated.";
        public const string Errors_SpfNetworkDeletionFailed = "The VM network {0} could not be deleted.";
        public const string Errors_NetworkCannotbeDeletedWhenVirtualMachinesExsits = "The network cannot be deleted while virtual machines use it.";
    }
}
