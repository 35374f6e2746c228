/*
 * Plain data shapes for disk-and-snapshot listings and compute quotas. A payload holds a value
 * list of AzureStackDiskAndSnapsotValue items, and each item carries an id, name, sku and
 * properties. Constructors create every list and nested object up front, so a newly built instance
 * never has null children. AzureStackDiskAndSnapshotSize holds separate standard and premium
 * totals in GB.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class AzureStackDiskAndSnapshotPayload
    {
        public List<AzureStackDiskAndSnapsotValue> value { get; set; }

        public AzureStackDiskAndSnapshotPayload()
        {
            value = new List<AzureStackDiskAndSnapsotValue>();
        }
    }

    /// <summary>
    /// Holds a Name plus a Properties object that the constructor creates. The quota limits are
    /// decimals rather than integers.
    /// </summary>
    public class AzureStackComputeQuotaPayload
    {
        public string Name { get; set; }
        public AzureStackComputeQuotaProperties Properties { get; set; }

        public AzureStackComputeQuotaPayload()
        {
            this.Properties = new AzureStackComputeQuotaProperties();
        }
    }

    public class AzureStackComputeQuotaProperties
    {
        public decimal VirtualMachineCount { get; set; }
        public decimal CoresLimit { get; set; }
        public decimal AvailabilitySetCount { get; set; }
        public decimal VmScaleSetCount { get; set; }
        public decimal MaxAllocationStandardManagedDisksAndSnapshots { get; set; }
        public decimal MaxAllocationPremiumManagedDisksAndSnapshots { get; set; }
    }

    public class AzureStackDiskAndSnapsotValue
    {
        public string id { get; set; }

        public string name { get; set; }

        public AzureStackDiskAndSnapshotSku sku { get; set; }

        public AzureStackDiskAndSnapshotProperties properties { get; set; }

        /// <summary>
        /// Creating sku and properties here lets callers read sku.name or properties.diskSizeGB on
        /// a new instance without a null check.
        /// </summary>
        public AzureStackDiskAndSnapsotValue()
        {
            sku = new AzureStackDiskAndSnapshotSku();
            properties = new AzureStackDiskAndSnapshotProperties();
        }
    }

    public class AzureStackDiskAndSnapshotProperties
    {
        public decimal diskSizeGB { get; set; }

        public string provisioningState { get; set; }

        public string diskState { get; set; }
    }

    public class AzureStackDiskAndSnapshotSku
    {
        public string name { get; set; }

        public string tier { get; set; }
    }

    public class AzureStackDiskAndSnapshotSize
    {
        /// <summary>
        /// Two size totals split by tier; nothing in this file fills them.
        /// </summary>
        public decimal StandardDiskOrSnapshotSizeGB { get; set; }

        public decimal PremiumDiskOrSnapshotSizeGB { get; set; }
    }
}
