namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    /// <summary>
    /// Names of the storage the platform keeps in a tenant's Azure resource groups.
    /// </summary>
    public static class Storage
    {
        /// <summary>The Azure SQL storage in a resource group that holds the applications' logs.</summary>
        public const string DefaultStorageForDataAppLog = "applogstorage";
    }
}
