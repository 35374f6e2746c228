/*
 * Holds a flat summary of a tenant's compute asset. It is filled either from one VMM virtual
 * machine through the converting constructor, or from a VM role through ParseVMRoleToVMBase after
 * default construction. Both paths set the identity, status, location, instance count and asset
 * type. Only the virtual machine path fills CPU, memory and storage, which stay unset for roles.
 * Storage is derived by GetStorageUsageInGB, and role ids come from ComputeVMRoleId, so the same
 * subscription, service and role give the same id each time.
 */
namespace SelbeLix.WAP.SpfClient
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using SelbeLix.Common.VConnect.TenantManagement.Base;
    using SelbeLix.Common.VConnect.WAP.VM;
    using SelbeLix.WAP.SpfClient.Common;
    using SelbeLix.WAP.SpfClient.SpfService;
    using SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute;
    using Microsoft.Data.Edm;

    public class SpfVmBase : ISpfVmBase
    {
        public string Id { get; protected set; }
        /// <summary>
        /// Name mirrors Id, so for a VM role it is the composite id rather than the role name.
        /// </summary>
        public string Name { get { return this.Id; } }
        public Guid SubscriptionId { get; protected set; }

        public string DisplayName { get; protected set; }
        public string Status { get; protected set; }
        public string Type { get; protected set; }
        public string Location { get; protected set; }

        public string StatusLocalized { get; protected set; }

        public long? InstanceCount { get; protected set; }

        public int? CpuCount { get; set; }
        public bool? DynamicMemoryEnabled { get; set; }
        public int? DynamicMemoryMaximumMB { get; set; }
        public int? DynamicMemoryMinimumMB { get; set; }

        // memory in MB
        public int? Memory { get; set; }

        // storage in GB
        public double StorageInGB { get; set; }

        public SpfVmBase()
        {

        }
        // Converts VirtualMachine object provided by VMM in SPF to SpfVmBase
        public SpfVmBase(
            VirtualMachine vm,
            Guid subscriptionId)
        {
            this.SubscriptionId = subscriptionId;
            this.Id = vm.ID.ToString();
            this.DisplayName = vm.Name;
            this.Status = vm.Status;
            this.StatusLocalized = vm.StatusString;
            this.Location = vm.Cloud != null ? vm.Cloud.Name : string.Empty;

            this.CpuCount = vm.CPUCount != null ? (int?)vm.CPUCount : null;
            // A missing flag counts as disabled, unlike the size limits below, which stay null
            // when absent.
            this.DynamicMemoryEnabled = (vm.DynamicMemoryEnabled != null && vm.DynamicMemoryEnabled == true);
            this.DynamicMemoryMaximumMB = vm.DynamicMemoryMaximumMB != null ? vm.DynamicMemoryMaximumMB.Value : (int?)null;
            this.DynamicMemoryMinimumMB = vm.DynamicMemoryMinimumMB != null ? vm.DynamicMemoryMinimumMB.Value : (int?)null;
            // Unknown memory becomes 0 instead of null.
            this.Memory = vm.Memory.GetValueOrDefault();
            this.StorageInGB = GetStorageUsageInGB(vm);
            this.InstanceCount = 1;
            this.Type = VMAssetType.VM.ToString();
        }

        public void ParseVMRoleToVMBase(VMRole vmRole, string subscriptionId, string cloudServiceName)
        {
            // Guid.Parse throws FormatException when the subscription string is not a GUID, before
            // any other field is set.
            this.SubscriptionId = Guid.Parse(subscriptionId);
            this.Id = ComputeVMRoleId(subscriptionId, cloudServiceName, vmRole.Name);
            this.DisplayName = vmRole.Label;
            if (string.IsNullOrWhiteSpace(this.DisplayName))
            {
                this.DisplayName = vmRole.Name;
            }
            this.Status = vmRole.ProvisioningState;
            this.StatusLocalized = string.Empty;
            this.Location = string.Empty;
            // InstanceView must be non-null here, otherwise this line throws a
            // NullReferenceException.
            this.InstanceCount = vmRole.InstanceView.InstanceCount;
            this.Type = VMAssetType.VMRole.ToString();
        }

        public static double GetStorageUsageInGB(VirtualMachine vm)
        {
            long bytes = 0;
            foreach (VirtualHardDisk vhd in vm.VirtualHardDisks)
            {
                // Each disk counts at its maximum size, not its used size, and a disk with no size
                // adds nothing.
                bytes += vhd.MaximumSize.GetValueOrDefault();
            }

            foreach (VirtualDVDDrive dvd in vm.VirtualDVDDrives)
            {
                // Only drives whose ISO id is set and whose ISO is explicitly not linked add their
                // size, so a linked ISO or an unknown link state is skipped.
                if (dvd.ISOLinked != null && dvd.ISOLinked == false && dvd.ISOId != null)
                {
                    bytes += dvd.Size.GetValueOrDefault();
                }
            }
            // The factor is one divided by 1024 cubed, so 1073741824 bytes gives about 1.0.
            double ConversionFactorBtoGB = 0.000000000931322574615479;
            return (double)(bytes * ConversionFactorBtoGB);
        }

        public static string ComputeVMRoleId(string subscriptionId, string cloudServiceName, string vmRoleName)
        {
            // For example, subscription s, service web and role fe give "s__web__fe".
            return string.Format("{0}__{1}__{2}", subscriptionId, cloudServiceName, vmRoleName);
        }
    }

    public class SpfVmIpAddress
    {
        public string NetworkAdapterName { get; set; }
        public Guid? NetworkAdapterId { get; set; }
        public string NetworkName { get; set; }
        public Guid? NetworkId { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }
    }
}
