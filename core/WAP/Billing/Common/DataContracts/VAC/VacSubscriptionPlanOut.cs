/*
 * Describes a plan: identity, currency, VAT and discount percentages, counts of managed and
 * backed-up items, and storage, transfer and compute quotas. Each quantity is a double, paired
 * with a separate units string where units apply.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.VAC
{
    // I.e. available quota in a VAC for a given VAC tenant
    public class VacSubscriptionPlanOut
    {
        /// <summary>
        /// VAC Plan Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Kept apart from Id; the two are set independently and nothing here links them.
        /// </summary>
        public int VacPlanId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Currency { get; set; }
        public double VatPercent { get; set; }
        public double DiscountPercent { get; set; }
        public double ManagedServices { get; set; }
        public double ManagedVms { get; set; }
        public double ManagedWorkstations { get; set; }
        public double ManagedServers { get; set; }
        public double ManagedCloudAgents { get; set; }
        public double StoredVMBackups { get; set; }
        public double StoredServerBackups { get; set; }
        public double StoredWorkstationBackups { get; set; }
        public double CloudRepositoryValue { get; set; }
        /// <summary>
        /// The units are free text, so a value is read together with its unit, e.g. 2 with TB
        /// against 2048 with GB.
        /// </summary>
        public string CloudRepositoryValueUnits { get; set; } // GB, TB

        /// <summary>
        /// Stored apart from FreeSpaceValue; nothing here clears the value when the flag is off.
        /// </summary>
        public bool FreeSpaceEnabled { get; set; }
        public double FreeSpaceValue { get; set; }
        public string FreeSpaceValueUnits { get; set; } //GB, TB
        public double BackupDataTransferValue { get; set; }
        public string BackupDataTransferValueUnits { get; set; }
        public double ReplicationDataTransferValue { get; set; }
        public string ReplicationDataTransferValueUnits { get; set; }
        public double ReplicatedVMs { get; set; }
        public double CloudStorageQuota { get; set; }
        public string CloudStorageQuotaUnits { get; set; }

        /// <summary>
        /// The same flag, value and units pattern as free space, repeated here for cloud storage
        /// and for compute resources.
        /// </summary>
        public bool FreeCloudStorageEnabled { get; set; }
        public double FreeCloudStorageValue { get; set; }
        public string FreeCloudStorageValueUnits { get; set; }
        public bool FreeComputeResourcesEnabled { get; set; }
        public double FreeComputeResourcesValue { get; set; }
        public string FreeComputeResourcesValueUnits { get; set; }
        public double ComputeResourcesQuota { get; set; }
        public string ComputeResourcesQuotaUnits { get; set; }
    }
}
