namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Names of a quota plan's settings (QuotasService); each value is the setting's name.
    /// </summary>
    public static class CommonFiledNames
    {
        public const string ConnectionIds = "ConnectionIds";
        public const string ConnectionNetworks = "ConnectionNetworks";
        public const string ConnectionBackups = "ConnectionBackups";
        public const string QuotaValues = "QuotaValues";
        public const string TenantOperations = "TenantOperations";
    }
}
