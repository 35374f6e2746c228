/*
 * Data shape for a VAC subscription plan with its own Id and a separate VacPlanId. It holds a
 * name, a currency, VAT and discount percentages, and double values for managed agents, stored
 * backups, data transfer, cloud storage and compute. Sizes pair a double with a matching Units
 * string, and free allowances add an Enabled flag.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts.VAC
{
    public interface IVacSubscriptionPlanData
    {
        int Id { get; set; }
        int VacPlanId { get; set; }

        string Name { get; set; }
        string Description { get; set; }

        string Currency { get; set; }

        //Fees

        double VatPercent { get; set; }

        double DiscountPercent { get; set; }

        //Managed tenant agents

        double ManagedServices { get; set; }

        double ManagedVms { get; set; }

        double ManagedWorkstations { get; set; }

        double ManagedServers { get; set; }

        double ManagedCloudAgents { get; set; }

        //Storage requirements

        double StoredVMBackups { get; set; }

        double StoredServerBackups { get; set; }

        double StoredWorkstationBackups { get; set; }

        double CloudRepositoryValue { get; set; }

        String CloudRepositoryValueUnits { get; set; }

        /// <summary>
        /// The free-space allowance is read as three properties together: this flag, FreeSpaceValue
        /// and FreeSpaceValueUnits. Free cloud storage and free compute resources follow the same
        /// pattern.
        /// </summary>
        bool FreeSpaceEnabled { get; set; }

        double FreeSpaceValue { get; set; }

        String FreeSpaceValueUnits { get; set; }

        //Data transfer
        double BackupDataTransferValue { get; set; }

        String BackupDataTransferValueUnits { get; set; }

        double ReplicationDataTransferValue { get; set; }

        String ReplicationDataTransferValueUnits { get; set; }

        /// <summary>
        /// ReplicatedVMs is a plain double count with no Units property, unlike the transfer values
        /// before it.
        /// </summary>
        double ReplicatedVMs { get; set; }

        //Cloud Storage

        double CloudStorageQuota { get; set; }

        String CloudStorageQuotaUnits { get; set; }

        bool FreeCloudStorageEnabled { get; set; }

        double FreeCloudStorageValue { get; set; }

        String FreeCloudStorageValueUnits { get; set; }

        bool FreeComputeResourcesEnabled { get; set; }

        double FreeComputeResourcesValue { get; set; }

        String FreeComputeResourcesValueUnits { get; set; }

        //Compute Managed Resources

        double ComputeResourcesQuota { get; set; }

        String ComputeResourcesQuotaUnits { get; set; }
    }
}
