/*
 * Live state of one VM, tied to its config by VMConfigDataId and reachable back through VMConfig.
 * Holds guest OS details, configured CPU and memory, disk count, uptime, power state, IP address
 * and tools status. Custom properties and a device list are included. IsFolder, Name and Location
 * are read-only.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    using System;
    using System.Collections.Generic;
    using VSphere;

    /// <summary>
    /// Defines a simple virtual machine runtime information contarct.
    /// </summary>
    public interface IVMRuntimeData
    {
        int VMConfigDataId { get; set; }

        string VMId { get; set; }

        string ComputerName { get; set; }

        int ConfigMemoryMB { get; set; }

        int ConfigNumCpu { get; set; }

        string GuestFamily { get; set; }

        string GuestFullName { get; set; }

        string GuestGuestState { get; set; }

        bool GuestOperationsReady { get; set; }

        int NumDisks { get; set; }

        long QuickStatUptimeSeconds { get; set; }

        long QuickStatUsedPrivateMemoryMB { get; set; }

        DateTime LastUpdatedTime { get; set; }

        /// <summary>
        /// Uses the platform-neutral ResourceRuntimeState, not the vSphere
        /// VirtualMachinePowerState.
        /// </summary>
        ResourceRuntimeState RuntimePowerState { get; set; }

        string IpAddress { get; set; }

        string CustomPropertiesString { get; set; }

        IVMConfigData VMConfig { get;}
        bool IsFolder { get; }
        string Name { get; }
        string Location { get; }

        /// <summary>
        /// The vSphere tools enum, brought in through the VSphere namespace import.
        /// </summary>
        VirtualMachineToolsStatus ToolsStatus { get; set; }

        string GetCustomProperty(string name);

        void SetCustomProperty(string name, string value, bool isEncrypted = false, string protectPurpose = null);

        IEnumerable<IVMRuntimeDevicesData> VMDevices { get; }
    }
}
