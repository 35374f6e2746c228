namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    /// <summary>
    /// Custom property keys of a vCenter VM's configuration.
    /// </summary>
    public static class PlatformConstants
    {
        /// <summary>The vCenter folder the VM was created in.</summary>
        public const string CustomPropertyInFoldername = "FolderName";

        /// <summary>The folder of the VM's network.</summary>
        public const string CustomPropertyNetworkFoldername = "NetworkFolderName";
    }
}
