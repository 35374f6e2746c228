namespace SelbeLix.WAP.VConnectServices.Protection
{
    /// <summary>
    /// Licence feature names checked by the tenant's resource-template actions.
    /// </summary>
    public static class LicenseFeatures
    {
        public const string CreateResourceTemplate = "CreateResourceTemplate";
    }
}
