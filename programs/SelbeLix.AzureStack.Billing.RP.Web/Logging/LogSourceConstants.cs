namespace SelbeLix.AzureStack.Billing.RP.Web.Logging
{
    /// <summary>
    /// Defines some primary constants for identifying log sources.
    /// </summary>
    internal static class LogSourceConstants
    {
        /// <summary>
        /// The primary namespace identifier used for all log sources.
        /// </summary>
        public const string SourcePrefix = "SelbeLix.AzureStack.Billing";

        /// <summary>
        /// The core namespace identifier used for all log sources.
        /// </summary>
        public const string Core = LogSourceConstants.SourcePrefix + ".Core";
    }
}
