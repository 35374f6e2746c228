namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Names of licensed product features and their sub-features (ProductLicenseService).
    /// </summary>
    public static class ProductFeatureConstants
    {
        public const string TENANT_VM_CREATION = "TENANT_VM_CREATION";
        public const string TENANT_VM_CREATION_DISABLED = "TENANT_VM_CREATION_DISABLED";
    }
}
