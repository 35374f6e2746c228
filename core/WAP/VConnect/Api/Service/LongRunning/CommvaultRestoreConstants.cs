namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    /// <summary>
    /// Values of the Commvault restore request that CommvaultRestoreSubTaskHelpers builds (written from
    /// its calls: flags are "0"/"1" as the request's XML attributes take them).
    /// </summary>
    internal static class CommvaultRestoreConstants
    {
        public const string FalseString = "0";
        public const string TrueString = "1";
        /// <summary>The restore option's and sub task's type.</summary>
        public const string Four = "4";
        /// <summary>The sub task's operation type (restore).</summary>
        public const string OneFalseString = "1001";
        /// <summary>The browse time range's type (absolute times).</summary>
        public const string TimeRangeType = "1";
        /// <summary>The virtual server agent's application id, which the vCenter instance names.</summary>
        public const string VCenterFlag = "106";
        /// <summary>Commvault's instance names of the two hypervisors.</summary>
        public const string HyperVUpperCase = "HYPER-V";
        public const string VmWareInstanceName = "VMware";
    }
}
