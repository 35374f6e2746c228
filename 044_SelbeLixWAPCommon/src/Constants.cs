namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Names shared by the WAP extensions.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// App settings naming the organisations' API settings table (base64 of its SAS address), region and
        /// service instance; the same settings the billing side's OrgApiSettingsManager reads.
        /// </summary>
        public static class Settings
        {
            public const string ServiceProviderName = "HybrOrgSettingsStorageConnection";
            public const string RegionName = "HybrRegion";
            public const string ServiceInstanceName = "HybrServiceInstance";
        }

        /// <summary>
        /// Log levels of a VM's operation log entry (UpdateVMConfigLastOperation's logLevel).
        /// </summary>
        public const string OperationStepErrored = "ERROR";
        public const string OperationStepInprogress = "INFO";
    }
}
