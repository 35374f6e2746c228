/*
 * Holds the constant strings that the vConnect services use for permission checks, skipped
 * performance metrics and failed backup-job changes. Because they are const, changing a value
 * requires recompiling.
 */
namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Messages and fixed names of the vConnect services (permission commands, performance metrics, backup jobs).
    /// </summary>
    internal static class Localized
    {
        public const string CommandPermissionsCategoryDefaultValue = "Default";
        public const string LongRunningOperation = "LongRunningOperation";
        /// <summary>
        /// {0} takes the name of the operation that was refused.
        /// </summary>
        public const string SubscriptionPermissionDenied = "The subscription is not permitted to run the operation '{0}'.";
        public const string SpfDsVmIdIsNull = "The SPF VM has no data-source VM id; its performance metrics are skipped.";
        public const string SpfViewTypeIsNull = "The SPF performance view type is not set; its performance metrics are skipped.";
        public const string SpfServiceBusReponseIncorrectForVMPerformanceQuery = "The SPF service bus answered the VM performance query with an unexpected response.";
        public const string VSphereConnectionNotFoundForPerformanceMetrics = "The VM's vSphere connection was not found; its performance metrics are skipped.";
        public const string VMwarePerformanceMetricsError = "Reading the VMware performance metrics failed: {0}";
        public const string CsspFailedForCreateBackupJob = "Changing the backup job failed: {0}";
        /// <summary>
        /// Takes three placeholders in order: the subscription, the failure, then a further detail.
        /// Formatting it with fewer arguments throws a FormatException.
        /// </summary>
        public const string CreateBackupJobModificationFailed = "Changing the backup job of subscription {0} failed: {1}. {2}";
    }
}
