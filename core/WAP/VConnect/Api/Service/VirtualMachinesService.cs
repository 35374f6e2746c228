/*
 * Keeps the service database in step with the virtual machines it manages, and serves tenant and
 * admin requests about them. Static helpers copy runtime readings (power, guest, disks, devices)
 * into runtime rows, keep open raw-usage rows for disk and compute size, and match a VM's CPU and
 * memory to a compute-instance row. Instance methods each open a repository from
 * `_vConnectRepoFactory`, or use one passed in, to list and page VMs, validate names, create and
 * update VM configs within quota and license limits, reset failed deployments, and queue
 * migrations. They also fetch console screenshots and build a signed console-gateway URL. Runtime
 * updates end with `SaveChanges`. VM changes also reconfigure the VM through a `VSphereClient` and
 * then invalidate the subscription's VM config cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Microsoft.IdentityModel.Tokens;
using Microsoft.WindowsAzure.Management.Models;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Service instance bound to one repository factory and one admin flag. The flag widens lookups
    /// and skips quota checks in several methods below. Most helpers are static and take the
    /// repository as an argument, so callers can share one unit of work across them.
    /// </summary>
    public class VirtualMachinesService : CommonVirtualMachineService, IVirtualMachinesService, ICommonVirtualMachinesService
    {
        /// <summary>
        /// Passes the factory and admin flag to the base class, which exposes them as
        /// `_vConnectRepoFactory` and `IsAdmin` to the instance methods here.
        /// </summary>
        public VirtualMachinesService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin)
            : base(repositoryFactory, isAdmin)
        {
        }

        /// <summary>
        /// One static lock shared by every instance in the process. Only `AddOrUpdateDiskRawUsage`
        /// takes it, so the read-sum-write of disk usage for a VM runs one thread at a time.
        /// </summary>
        private static readonly object _vmLock = new object();

        /// <summary>
        /// Creates is if not existing and updates/saves all VM runtime(vSphere) data, and at the end calls context.SaveChanges().
        /// </summary>
        /// <param name="context">Assuming context is already instantiated</param>
        /// <param name="vmInfo"></param>
        /// <param name="config"></param>
        /// <returns>The created or udpated VMRuntimeData</returns>
        public static IVMRuntimeData UpdateVMRuntimeData(IVConnectOpsProviderRepository context, IVMRuntimeData vmInfo, IVMConfigData config)
        {
            // add VM runtime data
            var existingVMRuntimeData = context.GetVMRuntimeData(config.Id);
            // Updates the existing row in place. Otherwise a new row is built and handed to the
            // repository. Both branches then run the same device, usage and compute-instance
            // steps.
            if (existingVMRuntimeData != null)
            {
                // Counters and state fields are always overwritten with the latest reading, even
                // when zero.
                existingVMRuntimeData.ComputerName = vmInfo.ComputerName;
                existingVMRuntimeData.ConfigMemoryMB = vmInfo.ConfigMemoryMB;
                existingVMRuntimeData.ConfigNumCpu = vmInfo.ConfigNumCpu;
                // String fields below are copied only when non-empty, so a reading that lacks
                // guest or network details keeps the last known value instead of blanking it.
                if (!string.IsNullOrEmpty(vmInfo.GuestFamily))
                    existingVMRuntimeData.GuestFamily = vmInfo.GuestFamily;
                if (!string.IsNullOrEmpty(vmInfo.GuestFullName))
                    existingVMRuntimeData.GuestFullName = vmInfo.GuestFullName;
                if (!string.IsNullOrEmpty(vmInfo.GuestGuestState))
                    existingVMRuntimeData.GuestGuestState = vmInfo.GuestGuestState;
                existingVMRuntimeData.GuestOperationsReady = vmInfo.GuestOperationsReady;
                if (!string.IsNullOrEmpty(vmInfo.IpAddress))
                    existingVMRuntimeData.IpAddress = vmInfo.IpAddress;
                // The incoming time may be `DateTime.MinValue`. The check a few lines down
                // replaces that with the current UTC time.
                existingVMRuntimeData.LastUpdatedTime = vmInfo.LastUpdatedTime;
                existingVMRuntimeData.QuickStatUptimeSeconds = vmInfo.QuickStatUptimeSeconds;
                existingVMRuntimeData.QuickStatUsedPrivateMemoryMB = vmInfo.QuickStatUsedPrivateMemoryMB;
                existingVMRuntimeData.RuntimePowerState = vmInfo.RuntimePowerState;
                existingVMRuntimeData.CustomPropertiesString = vmInfo.CustomPropertiesString;
                existingVMRuntimeData.ToolsStatus = vmInfo.ToolsStatus;
                if (!string.IsNullOrEmpty(vmInfo.VMId))
                    existingVMRuntimeData.VMId = vmInfo.VMId;
                existingVMRuntimeData.NumDisks = vmInfo.NumDisks;
                //  Can't be empty for vmware vm.
                if (existingVMRuntimeData.LastUpdatedTime == DateTime.MinValue)
                    existingVMRuntimeData.LastUpdatedTime = DateTime.UtcNow;
            }
            else
            {
                // New row keyed to the config id. Every reading is copied as is, including empty
                // strings, since there is no earlier value to keep.
                existingVMRuntimeData = new VMRuntimeData
                {
                    ComputerName = vmInfo.ComputerName,
                    ConfigMemoryMB = vmInfo.ConfigMemoryMB,
                    ConfigNumCpu = vmInfo.ConfigNumCpu,
                    GuestFamily = vmInfo.GuestFamily,
                    GuestFullName = vmInfo.GuestFullName,
                    GuestGuestState = vmInfo.GuestGuestState,
                    GuestOperationsReady = vmInfo.GuestOperationsReady,
                    IpAddress = vmInfo.IpAddress,
                    LastUpdatedTime = vmInfo.LastUpdatedTime,
                    QuickStatUptimeSeconds = vmInfo.QuickStatUptimeSeconds,
                    QuickStatUsedPrivateMemoryMB = vmInfo.QuickStatUsedPrivateMemoryMB,
                    RuntimePowerState = vmInfo.RuntimePowerState,
                    ToolsStatus = vmInfo.ToolsStatus,
                    VMId = vmInfo.VMId,
                    VMConfigDataId = config.Id,
                    NumDisks = vmInfo.NumDisks,
                    CustomPropertiesString = vmInfo.CustomPropertiesString,
                };
                //  Can't be empty for vmware vm.
                if (existingVMRuntimeData.LastUpdatedTime == DateTime.MinValue)
                    existingVMRuntimeData.LastUpdatedTime = DateTime.UtcNow;
                // The repository's returned instance replaces the local one, so later steps and
                // the caller use whatever object the repository tracks.
                existingVMRuntimeData = context.AddVMRuntimeData(existingVMRuntimeData);
            }
            // Syncs device rows for this VM from the reading's device list. A null list adds and
            // removes nothing.
            UpdateVMRuntimeDevices(context, existingVMRuntimeData.VMConfigDataId, vmInfo.VMDevices);

            // Recomputes the disk-size usage row from the stored device rows before the optional
            // compute-instance step.
            AddOrUpdateDiskRawUsage(context, config);
            // Matching CPU and memory to a compute instance runs only when the repository's
            // setting for real-time compute-instance sync is on.
            bool syncRealTimeComputeInstance = context.IsSyncRealTimeComputeInstance();
            if (syncRealTimeComputeInstance)
            {
                // Passes the reading's `ComputeInstanceName` custom property, which only the Aws
                // and Azure branches of `UpdateRealTimeComputeInstance` use.
                UpdateRealTimeComputeInstance(context, vmInfo.ConfigMemoryMB, vmInfo.ConfigNumCpu, config, vmInfo.GetCustomProperty("ComputeInstanceName"));
            }
            // One save commits the runtime row, the device changes and any compute-instance change
            // together.
            context.SaveChanges();
            return existingVMRuntimeData;
        }

        /// <summary>
        /// The function creates new real time compute instance on vm create or ON VM change based on the changed memory and cpu. "Save changes must be called outside the funcation"
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ConfigMemoryMB"></param>
        /// <param name="ConfigNumCpu"></param>
        /// <param name="vmConfig"></param>
        /// <param name="computeInstanceName"></param>
        public static void UpdateRealTimeComputeInstance(SelbeLix.WAP.VConnect.Public.Contracts.IVConnectOpsProviderRepository context, long ConfigMemoryMB, Int32 ConfigNumCpu, IVMConfigData vmConfig, string computeInstanceName = null)
        {
            // `ci` stays null unless a branch finds or creates an instance.
            IComputeInstanceData ci = null;
            // The config is fetched again by subscription and id; this fetched `config` is the
            // object whose `ComputeInstanceId` is changed, while `vmConfig` supplies the values
            // being compared.
            IVMConfigData config = context.GetVMConfig(vmConfig.SubscriptionId, vmConfig.Id);
            switch (vmConfig.ConnectionType)
            {
                // On-premises connection types match by size: a new instance is picked only when
                // the VM's CPU or memory differs from its current compute instance.
                case ConnectionTypeEnum.SpfVmCloud:
                case ConnectionTypeEnum.VSphere:

                    // Example: current instance is 2 cores / 4096 MB and the reading says 4 cores
                    // / 4096 MB. The core count differs, so a matching instance is sought.
                    if (ConfigMemoryMB != vmConfig.ComputeInstance.MemoryMB || ConfigNumCpu != vmConfig.ComputeInstance.CPUCores)
                    {
                        // A VM already on a real-time instance skips the catalog lookup and goes
                        // straight to the custom-instance call. Others first try an instance of
                        // that size in the same instance group.
                        if (vmConfig.ComputeInstance.Category != ObjectCategoryNames.RealTimeCI)
                            ci = context.GetComputeInstance(ConfigNumCpu, ConfigMemoryMB, vmConfig.ComputeInstance.ComputeInstanceGroup);

                        // No catalog match, or a real-time current instance: get or create a
                        // custom instance with exactly these cores and memory.
                        if (ci == null)
                            ci = context.AddCustomComputeInstanceIfNotExists(ConfigNumCpu, ConfigMemoryMB);
                        // Points the VM at the chosen instance, and this branch saves at once.
                        config.ComputeInstanceId = ci.Id;

                        context.SaveChanges();
                    }

                    break;
                // Cloud connection types match by instance name, not by size.
                case ConnectionTypeEnum.Aws:
                case ConnectionTypeEnum.Azure:
                    // Every occurrence of the literal `AWS_` is removed from the name before
                    // lookup in the VM's current instance group.
                    ci = context.GetComputeInstance(computeInstanceName.Replace("AWS_", ""), vmConfig.ComputeInstance.ComputeInstanceGroup);

                    // Unknown names leave the VM's compute instance unchanged. This branch does
                    // not save; the caller's save commits the change.
                    if (ci != null)
                    {
                        config.ComputeInstanceId = ci.Id;
                    }
                    break;
                // Custom and any other connection types never change the compute instance.
                case ConnectionTypeEnum.Custom:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Creates is if not existing and updates/saves all VM runtime(vSphere) data, and at the end calls context.SaveChanges().
        /// </summary>
        /// <param name="context">Assuming context is already instantiated</param>
        /// <param name="vmInfo"></param>
        /// <param name="config"></param>
        /// <returns>The created or udpated VMRuntimeData</returns>
        public static IVMRuntimeData UpdateVMRuntimeData(IVConnectOpsProviderRepository context, SimpleClient.VMInfo vmInfo, IVMConfigData config)
        {
            // add VM runtime data
            IVMRuntimeData vMRuntimeData = context.GetVMRuntimeData(config.Id);
            // Same update-or-create flow as the overload above, but the reading comes from the
            // vSphere client type and needs mapping: memory cast to int, power and tools states
            // converted, custom properties serialized.
            if (vMRuntimeData != null)
            {
                vMRuntimeData.ComputerName = vmInfo.ComputerName;
                // The memory value is cast to `int` before storing.
                vMRuntimeData.ConfigMemoryMB = (int)vmInfo.ConfigMemoryMB;
                vMRuntimeData.ConfigNumCpu = vmInfo.ConfigNumCpu;
                // The host name is kept as a custom property, not a column, and only when present.
                if (!string.IsNullOrEmpty(vmInfo.HostName))
                    vMRuntimeData.SetCustomProperty(VMCustomProperty.RuntimeVMHostName, vmInfo.HostName);
                if (!string.IsNullOrEmpty(vmInfo.GuestFamily))
                    vMRuntimeData.GuestFamily = vmInfo.GuestFamily;
                if (!string.IsNullOrEmpty(vmInfo.GuestFullName))
                    vMRuntimeData.GuestFullName = vmInfo.GuestFullName;
                if (!string.IsNullOrEmpty(vmInfo.GuestGuestState))
                    vMRuntimeData.GuestGuestState = vmInfo.GuestGuestState;
                vMRuntimeData.GuestOperationsReady = vmInfo.GuestOperationsReady;
                if (!string.IsNullOrEmpty(vmInfo.IpAddress))
                    vMRuntimeData.IpAddress = vmInfo.IpAddress;
                vMRuntimeData.LastUpdatedTime = vmInfo.LastUpdatedTime;
                vMRuntimeData.QuickStatUptimeSeconds = vmInfo.QuickStatUptimeSeconds;
                vMRuntimeData.QuickStatUsedPrivateMemoryMB = vmInfo.QuickStatUsedPrivateMemoryMB;
                // Converts the vSphere power enum into the service's runtime state; see
                // `GetPowerState` below.
                vMRuntimeData.RuntimePowerState = GetPowerState(vmInfo.RuntimePowerState);
                // Replaces the whole custom-properties string with indented JSON of the reading's
                // properties. The host-name and VmMor properties are then set again on top of it.
                vMRuntimeData.CustomPropertiesString = JsonConvert.SerializeObject(vmInfo.CustomProperties, Formatting.Indented);
                // Converts the vSphere tools enum; `toolsOld` and any other value become
                // `toolsOld`.
                vMRuntimeData.ToolsStatus = GetToolsStatus(vmInfo.ToolsStatus);
                if (!string.IsNullOrEmpty(vmInfo.VMId))
                    vMRuntimeData.VMId = vmInfo.VMId;
                vMRuntimeData.NumDisks = vmInfo.NumDisks;
                //  Can't be empty for vmware vm.
                if (vMRuntimeData.LastUpdatedTime == DateTime.MinValue) vMRuntimeData.LastUpdatedTime = DateTime.UtcNow;

                // The managed-object id is stored under `VMMorVmid` only when the reading has one,
                // so an empty reading keeps the earlier id.
                if (!string.IsNullOrEmpty(vmInfo.VmMor))
                    vMRuntimeData.SetCustomProperty(CustomPropertyConstants.VMMorVmid, vmInfo.VmMor);
            }
            else
            {
                // New row from the vSphere reading, keyed to the config id.
                vMRuntimeData = new VMRuntimeData
                {
                    ComputerName = vmInfo.ComputerName,
                    ConfigMemoryMB = (int)vmInfo.ConfigMemoryMB,
                    ConfigNumCpu = vmInfo.ConfigNumCpu,
                    GuestFamily = vmInfo.GuestFamily,
                    GuestFullName = vmInfo.GuestFullName,
                    GuestGuestState = vmInfo.GuestGuestState,
                    GuestOperationsReady = vmInfo.GuestOperationsReady,
                    IpAddress = vmInfo.IpAddress,
                    LastUpdatedTime = vmInfo.LastUpdatedTime,
                    QuickStatUptimeSeconds = vmInfo.QuickStatUptimeSeconds,
                    QuickStatUsedPrivateMemoryMB = vmInfo.QuickStatUsedPrivateMemoryMB,
                    RuntimePowerState = GetPowerState(vmInfo.RuntimePowerState),
                    ToolsStatus = GetToolsStatus(vmInfo.ToolsStatus),
                    VMId = vmInfo.VMId,
                    VMConfigDataId = config.Id,
                    NumDisks = vmInfo.NumDisks,
                    CustomPropertiesString = JsonConvert.SerializeObject(vmInfo.CustomProperties, Formatting.Indented),
                };
                // On creation the host name and managed-object id are written unconditionally,
                // even when empty, unlike the update branch.
                vMRuntimeData.SetCustomProperty(VMCustomProperty.RuntimeVMHostName, vmInfo.HostName);
                vMRuntimeData.SetCustomProperty(CustomPropertyConstants.VMMorVmid, vmInfo.VmMor);

                //  Can't be empty for vmware vm.
                if (vMRuntimeData.LastUpdatedTime == DateTime.MinValue) vMRuntimeData.LastUpdatedTime = DateTime.UtcNow;
                // As in the other overload, the tracked instance returned by the repository is
                // used from here on.
                vMRuntimeData = context.AddVMRuntimeData(vMRuntimeData);
            }
            // The reading's device dictionary maps device name to device type. Each entry becomes
            // one device row for this config. An empty dictionary yields an empty list, which
            // removes all stored devices.
            var devices = vmInfo.RuntimeDevices.Select(d => (IVMRuntimeDevicesData)new VMRuntimeDevicesData { VMConfigDataId = vMRuntimeData.VMConfigDataId, DeviceName = d.Key, DeviceType = d.Value }).ToList();
            UpdateVMRuntimeDevices(context, vMRuntimeData.VMConfigDataId, devices);

            // Disk usage is recomputed from the device rows the repository returns for this
            // config.
            AddOrUpdateDiskRawUsage(context, config);

            bool syncRealTimeComputeInstance = context.IsSyncRealTimeComputeInstance();
            if (syncRealTimeComputeInstance)
            {
                // No compute-instance name is passed, so only the size-based branches can act
                // here.
                UpdateRealTimeComputeInstance(context, vmInfo.ConfigMemoryMB, vmInfo.ConfigNumCpu, config);
            }
            // Single save for runtime row, devices, usage and compute-instance changes.
            context.SaveChanges();

            return vMRuntimeData;
        }

        // delete existing devices in db that are not in the given list
        private static void UpdateVMRuntimeDevices(IVConnectOpsProviderRepository context, int vmConfigDataId, IEnumerable<IVMRuntimeDevicesData> listFromPS)
        {
            // Each incoming device is added or updated first.
            if (listFromPS != null)
            {
                foreach (var vm in listFromPS)
                    context.AddOrUpdateVMRuntimeDevices(vm);
            }
            // Stored rows are then listed, and any whose name and type pair is not in the incoming
            // list is removed. With a null list nothing is removed; with an empty list every
            // stored device is removed.
            var devicesInDB = context.GetVMRuntimeDevicesData(vmConfigDataId).ToList();
            foreach(var vm in devicesInDB)
            {
                // A device counts as present only when both name and type match. A device whose
                // type changed is added under the new pair and its old pair is removed.
                if (listFromPS != null && !listFromPS.Any(d => d.DeviceName == vm.DeviceName && d.DeviceType == vm.DeviceType))
                {
                    context.RemoveVMRuntimeDevices(vm);
                }
            }
        }

        /// <summary>
        /// Same sync as the overload above, for device info objects: rows are built from them, with
        /// their `Information` stored as custom properties.
        /// </summary>
        private static void UpdateVMRuntimeDevices(IVConnectOpsProviderRepository context, int vmConfigDataId, List<VMRuntimeDeviceInfo> listFromPS)
        {
            if (listFromPS != null)
            {
                foreach (var item in listFromPS)
                {
                    var device = new VMRuntimeDevicesData
                    {
                        VMConfigDataId = vmConfigDataId,
                        DeviceName = item.Name,
                        DeviceType = item.Type,
                    };
                    // The `ProvisionedStorageGB` entry in these properties is what
                    // `AddOrUpdateDiskRawUsage` later sums.
                    device.SetCustomProperties(item.Information);
                    context.AddOrUpdateVMRuntimeDevices(device);
                }
            }
            // Removal pass: matches on device name and type, so a null list keeps every stored
            // row.
            var storedVMRuntimeDevices = context.GetVMRuntimeDevicesData(vmConfigDataId).ToList();
            foreach(var storedDevice in storedVMRuntimeDevices)
            {
                if (listFromPS != null && !listFromPS.Any(deviceFromPs => deviceFromPs.Name == storedDevice.DeviceName && deviceFromPs.Type == storedDevice.DeviceType))
                {
                    context.RemoveVMRuntimeDevices(storedDevice);
                }
            }
        }

        /// <summary>
        /// Maps the vSphere tools status one to one. `toolsOld` shares the default arm, so any
        /// unlisted value is reported as `toolsOld`.
        /// </summary>
        private static VirtualMachineToolsStatus GetToolsStatus(Vim25Api.VirtualMachineToolsStatus p)
        {
            switch (p)
            {
                case Vim25Api.VirtualMachineToolsStatus.toolsNotInstalled:
                    return VirtualMachineToolsStatus.toolsNotInstalled;
                case Vim25Api.VirtualMachineToolsStatus.toolsNotRunning:
                    return VirtualMachineToolsStatus.toolsNotRunning;
                case Vim25Api.VirtualMachineToolsStatus.toolsOk:
                    return VirtualMachineToolsStatus.toolsOk;
                case Vim25Api.VirtualMachineToolsStatus.toolsOld:
                default:
                    return VirtualMachineToolsStatus.toolsOld;
            }
        }
        /// <summary>
        /// Maps vSphere power states: `poweredOn` gives Running, `suspended` gives Suspended, and
        /// `poweredOff` or any other value gives Stopped.
        /// </summary>
        public static ResourceRuntimeState GetPowerState(Vim25Api.VirtualMachinePowerState virtualMachinePowerState)
        {
            switch (virtualMachinePowerState)
            {
                case Vim25Api.VirtualMachinePowerState.poweredOn:
                    return ResourceRuntimeState.Running;
                case Vim25Api.VirtualMachinePowerState.suspended:
                    return ResourceRuntimeState.Suspended;
                case Vim25Api.VirtualMachinePowerState.poweredOff:
                default:
                    return ResourceRuntimeState.Stopped;
            }
        }

        /// <summary>
        /// Maps a textual power state case-insensitively by lowercasing first. Example: "PoweredOn"
        /// becomes "poweredon", which gives Running.
        /// </summary>
        public static ResourceRuntimeState GetPowerState(string p)
        {
            switch (p.ToLower())
            {
                // Only "off" gives Stopped.
                case "off":
                    return ResourceRuntimeState.Stopped;
                case "poweredon":
                case "starting":
                case "running":
                case "updating":
                    return ResourceRuntimeState.Running;
                // "paused" and every unlisted text, for example "Saved", give Suspended.
                case "paused":
                default:
                    return ResourceRuntimeState.Suspended;
            }
        }

        /// <summary>
        /// Builds a usage row from the VM's current compute instance and the total provisioned disk
        /// of its stored devices, then hands it to `UpdateLastDiskRawUsageAndAddNew`. Aws VMs are
        /// skipped entirely.
        /// </summary>
        public static void AddOrUpdateDiskRawUsage(SelbeLix.WAP.VConnect.Public.Contracts.IVConnectOpsProviderRepository context, IVMConfigData vmConfig)
        {
            // Serializes concurrent disk-usage updates in this process; see `_vmLock`.
            lock (_vmLock)
            {
                if (vmConfig.ConnectionType != ConnectionTypeEnum.Aws)
                {
                    // Sums whole gigabytes across devices. Devices without the
                    // `ProvisionedStorageGB` property add nothing.
                    int sumOfDisksInGB = 0;
                    var devices = context.GetVMRuntimeDevicesData(vmConfig.Id);
                    foreach (var device in devices)
                    {
                        Dictionary<string, string> deviceDic = device.GetCustomProperties();
                        string provisionedStorageKey = "ProvisionedStorageGB";
                        // Example: two devices with 40 and 60 give 100 GB, so `DiskSizeMB` becomes
                        // 100 × 1024 = 102400.
                        if (deviceDic.ContainsKey(provisionedStorageKey))
                        {
                            var info = deviceDic[provisionedStorageKey];
                            sumOfDisksInGB += info.TryParseInt();
                        }
                    }
                    // The new row would start now and stay open. CPU and memory values come from
                    // the VM's current compute instance.
                    var newUsageData = new RawUsageData
                    {
                        VMConfigId = vmConfig.Id,
                        ComputeInstanceName = vmConfig.ComputeInstance.Name,
                        ComputeCores = vmConfig.ComputeInstance.CPUCores,      // in case of seperate/custom instance, ComputeCores calc is different
                        AllocatedCPUCores = vmConfig.ComputeInstance.CPUCores,
                        AllocatedMemoryMB = vmConfig.ComputeInstance.MemoryMB,
                        DiskSizeMB = sumOfDisksInGB * 1024,
                        UsageStartTime = DateTime.UtcNow,
                        UsageEndTime = null
                    };

                    // Whether this row is stored depends on the comparison with the last usage
                    // row.
                    UpdateLastDiskRawUsageAndAddNew(context, newUsageData);
                }
            }
        }

        /// <summary>
        /// Records a disk-size change only. Nothing happens when the VM has no usage row yet or
        /// when the size is unchanged.
        /// </summary>
        public static void UpdateLastDiskRawUsageAndAddNew(IVConnectOpsProviderRepository context, RawUsageData newUsageData)
        {
            // Latest usage row for the VM, as returned by `GetLastRawUsage`.
            var existingData = context.GetLastRawUsage(newUsageData.VMConfigId);
            // Example: the last row holds 40960 MB and the new size is 51200 MB. The sizes differ,
            // so one of the two branches below runs.
            if (existingData != null && existingData.DiskSizeMB != newUsageData.DiskSizeMB)
            {
                // if not first time then mark end time and create new data
                if (existingData.DiskSizeMB != 0)
                {
                    // Closes the old row at the new row's start time, so the two periods meet
                    // without a gap, then adds the new row.
                    existingData.UsageEndTime = newUsageData.UsageStartTime;
                    context.AddRawUsage(newUsageData);
                }
                else    // if first time then just set disk size
                {
                    // A last row with size 0 is filled in place instead of being closed, so no
                    // zero-size period is kept.
                    existingData.DiskSizeMB = newUsageData.DiskSizeMB;
                }
                // Saves only when something changed.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Builds a config for a discovered VM. It picks the oldest compute instance whose memory
        /// and cores match the VM exactly. Example: instances A (2 cores, 4096 MB, created first)
        /// and B (same size, created later) both match a 2-core 4096 MB VM, and A is chosen.
        /// </summary>
        public static IVMConfigData CreateNewVMConfigData(PlatformConnectionData pc, IEnumerable<IComputeInstanceData> computeInstances, string subscriptionId, SimpleClient.VMInfo vm, string vmCustomPropsString, string message, IVConnectRepository context, IVMConfigData existingVMDataConfig = null, string ownerUserId = null)
        {
            // Materialized once because the list is searched twice.
            var cis = computeInstances.ToList();
            var computeInstance = cis.Where(i => i.MemoryMB == vm.ConfigMemoryMB && i.CPUCores == vm.ConfigNumCpu).OrderBy(i => i.CreatedDate).FirstOrDefault();

            // Without an exact match the newest instance overall is used. `First` throws when the
            // list is empty.
            if (computeInstance == null)
            {
                // should not be null because we added default instance by giving specific number of CPU Cores
                computeInstance = cis.OrderByDescending(i => i.CreatedDate).First();
            }
            return CreateNewVMConfigData(pc, computeInstance, subscriptionId, vm, vmCustomPropsString, message, context, existingVMDataConfig, ownerUserId);
        }

        /// <summary>
        /// Builds a new, unsaved config for a VM that already exists on the platform, so state and
        /// status start as created and succeeded. The caller stores it.
        /// </summary>
        public static IVMConfigData CreateNewVMConfigData(PlatformConnectionData pc, IComputeInstanceData computeInstance, string subscriptionId, SimpleClient.VMInfo vm, string vmCustomPropsString, string message, IVConnectRepository context, IVMConfigData existingVMDataConfig = null, string ownerUserId = null)
        {
            var vmConfig = new VMConfigData
            {
                CreateTime = DateTime.UtcNow,
                CurrentState = ResourceConfigState.Created, //  We are populating the VM config because the VM exists
                DesiredState = ResourceConfigState.Created, //  We are populating the VM config because the VM exists
                LastConfigUpdatedTime = DateTime.UtcNow,
                LastOperationMessage = message,
                LastOperationTime = DateTime.UtcNow,
                OperationStatus = ResourceConfigOperationStatus.Succeeded,  //  We are populating the VM config because the VM exists
                SubscriptionId = subscriptionId,
                VMName = vm.VMName,
                ConnectionId = pc.ConnectionId,
                ConnectionType = pc.ConnectionType,
                ComputeInstanceId = computeInstance.Id
            };
            // Custom properties, unique id and owner come from the caller as given.
            vmConfig.CustomPropertiesString = vmCustomPropsString;
            vmConfig.UniqueId = vm.UniqueId;
            vmConfig.CreatedByUser = ownerUserId;
            // When replacing an existing config, the template, template parameters, post-restore
            // flag and resource group are carried over. Otherwise the subscription's default
            // resource group is used.
            if (existingVMDataConfig != null)
            {
                vmConfig.VMTemplateId = existingVMDataConfig.VMTemplateId;
                vmConfig.TemplateDefParamValuesString = existingVMDataConfig.TemplateDefParamValuesString;
                vmConfig.SetCustomProperty(CustomPropNames.CiColumnNames.HasPostRestoreConfiguration, existingVMDataConfig.GetCustomProperty(CustomPropNames.CiColumnNames.HasPostRestoreConfiguration));
                vmConfig.ResourceGroupId = existingVMDataConfig.ResourceGroupId;
            }
            else
            {
                // Resolves to 0 when the subscription has no default resource group.
                vmConfig.ResourceGroupId = GetDefaultResourceGroupId(context, subscriptionId);
            }
            return vmConfig;
        }

        /// <summary>
        /// Returns the id of the subscription's default resource group, or 0 when there is none. 0
        /// is the value `CreateNewVMConfigData` stores in that case.
        /// </summary>
        public static long GetDefaultResourceGroupId(IVConnectRepository context, string subscriptionId)
        {
            var defaultRG = context.GetDefaultResourceGroup(subscriptionId);
            if (defaultRG != null)
            {
                return defaultRG.Id;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Opens a repository for this call only and returns its connection list for the
        /// subscription, optionally only enabled ones.
        /// </summary>
        public List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId, bool isEnabledOnly)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                return context.GetSubscriptionConnectionInfos(subscriptionId, isEnabledOnly);
            }
        }

        /// <summary>
        /// Gathers limits, datastores, templates and compute instances for the create-VM form of
        /// one subscription connection. Fails early when the quota is used up.
        /// </summary>
        public CreateVMOptions GetCreateVMOptions(string subscriptionId, ISubscriptionConnectionsData subConnection)
        {
            using (var repo = _vConnectRepoFactory.Create())
            {

                var quotaUsage = repo.GetSubscriptionQuotaUsage(subscriptionId);

                string quotaMessage;
                // A consumed quota throws, with the quota message inserted into the warning text.
                if (quotaUsage.IsQuotaConsumed(out quotaMessage))
                {
                    throw new SelbeLixOpError(string.Format(ErrorMessages.SubscriptionQuota.WarningLimitsExceeded, quotaMessage));
                }

                // CPU and memory maxima come from remaining quota. Disk size has no limit beyond
                // `Int32.MaxValue`.
                var result = new CreateVMOptions
                {
                    MaxCpuCores = SubscriptionQuotaHelper.GetMaxCpuCores(quotaUsage),
                    MaxMemorySizeMB = SubscriptionQuotaHelper.GetMaximumMemorySizeMB(quotaUsage),
                    MaxDiskSizeMB = Int32.MaxValue,
                    IsHideVMNameInputFieldForTenants = repo.IsHideVMNameInputFieldForTenants(),
                    IsHideCpuAndMemoryInputFieldForTenants = repo.IsHideCpuAndMemoryInputFieldForTenants(),
                    ConnectionId = subConnection.ConnectionId,
                    ConnectionType = subConnection.ConnectionType
                };

                // Datastores allowed on the connection come as a JSON string list in a custom
                // property.
                string customPropVal = subConnection.GetCustomProperty(CustomPropNames.Connection.AllowedDatastores);
                if (string.IsNullOrEmpty(customPropVal))
                {
                    // fallback on vSphere connection only till we move persist on-prem connection info
                    string vcDatastoreString = repo.GetVCenterConnectionDatastoresString(subConnection.ConnectionId, ConnectionTypeEnum.VSphere);
                    // Fallback reads the vSphere connection's comma-separated datastore string.
                    // Example: "ds1,ds2" becomes ["ds1","ds2"], with no trimming of spaces. No
                    // string gives an empty list.
                    result.VCenterConnectionDataStores = string.IsNullOrEmpty(vcDatastoreString) ? new List<string>() : vcDatastoreString.Split(',').ToList();
                }
                else
                {
                    // The property is non-empty here, so the empty check always takes the
                    // deserialize path.
                    result.VCenterConnectionDataStores = string.IsNullOrEmpty(customPropVal) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(customPropVal);
                }

                // Templates are filtered by the connection's allowed list, then sized from compute
                // instances; see `GetVMTemplateDefs`.
                result.TemplateDefs = GetVMTemplateDefs(subConnection, repo);
                result.ComputeInstances = GetComputeInstancesForCreateVM(repo);
                return result;
            }
        }

        /// <summary>
        /// Loads the connection's template definitions, applies the allowed-template filter, then
        /// maps them using the full compute-instance list.
        /// </summary>
        private static List<VMTemplateDef> GetVMTemplateDefs(ISubscriptionConnectionsData subConnection, IVConnectRepository repo)
        {
            // we get the compute instances from the repo in a separate call. the templates have default sizes, but we need to update the values from the ci
            var templates = repo.GetVMTemplateDefs(subConnection.ConnectionId, true).ToList<IVSphereVMTemplateDefData>();
            // The mapper receives every compute instance, not only the create-VM subset.
            var mappedTemplates = VMTemplateDefsService.MapVMTemplates(FilterTemplateDefs(subConnection, templates), repo.GetComputeInstances().ToList());

            return mappedTemplates;
        }

        /// <summary>
        /// Filters templates by the connection's `AllowedTemplates` property, a JSON list of names.
        /// </summary>
        private static List<IVSphereVMTemplateDefData> FilterTemplateDefs(ISubscriptionConnectionsData subConnection, List<IVSphereVMTemplateDefData> vmTemplateDefDatas)
        {
            var result = new List<IVSphereVMTemplateDefData>();
            var templateDefsString = subConnection.GetCustomProperty(CustomPropNames.Connection.AllowedTemplates);
            // No property means no restriction: the input list is returned as is.
            if (string.IsNullOrEmpty(templateDefsString))
            {
                return vmTemplateDefDatas;
            }
            else
            {
                var allowedTemplates = JsonConvert.DeserializeObject<List<VMTemplateBasicInfo>>(templateDefsString);
                // A present but empty list allows nothing.
                if (allowedTemplates.Count < 1) return result;

                // Output follows the order of the allowed list. The first template with a matching
                // name is taken, and allowed names with no template are skipped.
                foreach (var allowed in allowedTemplates)
                {
                    var templateDefData = vmTemplateDefDatas.FirstOrDefault(v => v.Name == allowed.Name);
                    if (templateDefData != null)
                    {
                        result.Add(templateDefData);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Puts a failed create back into progress so its deployment runs again. Any other state
        /// throws with the current, desired and operation states in the message.
        /// </summary>
        public void ResetVMConfigState(string subscriptionId, DeleteVMConfigInput input)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                // Lookup is scoped to the subscription.
                var vmConfigData = context.GetVMConfig(subscriptionId, input.VmConfigDataId);
                //  Must be on manual operation failed state and desired state of deploy, to be reset in Manage VM screen.
                if (vmConfigData.CurrentState == ResourceConfigState.Error || vmConfigData.OperationStatus == ResourceConfigOperationStatus.Failed)
                {
                    // Only configs meant to exist (desired Created) can be reset. A failed delete
                    // or other desired state falls through to the exception.
                    if (vmConfigData.DesiredState == ResourceConfigState.Created)
                    {
                        // Look up the deployment data
                        // Update all statuses to pending
                        var deployment = context.Deployments.Include(DataContractConstants.Operations).SingleOrDefault(d => d.ResourceId == input.VmConfigDataId.ToString() && d.ResourceType == DataContractConstants.VMConfig);
                        // The deployment is matched on the config id as text and the VM config
                        // resource type. `SingleOrDefault` also throws if more than one matches.
                        if (deployment == null)
                        {
                            throw new ApplicationException(string.Format(ErrorMessages.OperationsDeploymentNotFound, input.VmConfigDataId));
                        }

                        // Marks the whole deployment running again.
                        deployment.Status = SelbeLix.Operations.Common.DeploymentStatus.Running;

                        foreach (var operation in deployment.Operations)
                        {
                            // Only operations in Error are restarted. Their retry count goes back
                            // to 0 so they get a full set of retries; finished operations stay as
                            // they are.
                            if (operation.ExecutionStatus == SelbeLix.Operations.Common.OperationExecutionStatus.Error)
                            {
                                //  When users click retry, reset a few fields, and off we go, running operation.
                                operation.ExecutionStatus = SelbeLix.Operations.Common.OperationExecutionStatus.Running;
                                operation.RetryCount = 0;
                            }

                        }
                        // Config moves to Configuring / InProgress and the last operation is
                        // recorded under the name "Admin".
                        vmConfigData.CurrentState = ResourceConfigState.Configuring;
                        vmConfigData.OperationStatus = ResourceConfigOperationStatus.InProgress;
                        context.UpdateVMConfigLastOperation(vmConfigData, "Admin");


                        // Cached VM configs for the subscription are dropped so readers see the
                        // reset state.
                        SubscriptionConfigUpdater.InvalidateVMConfigCache(subscriptionId);
                        return;
                    }
                }
                throw new Exception(string.Format(ErrorMessages.CouldNotResetVMState, vmConfigData.CurrentState, vmConfigData.DesiredState, vmConfigData.OperationStatus));
            }
        }

        /// <summary>
        /// Returns every compute instance as output objects, using a repository opened for this
        /// call.
        /// </summary>
        public List<ComputeInstanceOut> GetComputeInstances()
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                return MapComputeInstances(context.GetComputeInstances());
            }
        }

        /// <summary>
        /// Uses the caller's repository; `group` null is passed straight to the repository's
        /// create-VM list.
        /// </summary>
        public List<ComputeInstanceOut> GetComputeInstancesForCreateVM(IVConnectRepository context, string group = null)
        {
            return MapComputeInstances(context.GetComputeInstancesForCreateVM(group));
        }

        /// <summary>
        /// Copies each compute instance field by field into an output object.
        /// </summary>
        public static List<ComputeInstanceOut> MapComputeInstances(IEnumerable<IComputeInstanceData> computeInstances)
        {
            return computeInstances.Select(
                                    i => new ComputeInstanceOut
                                    {
                                        CPUCores = i.CPUCores,
                                        Category = i.Category,
                                        ComputeInstanceGroup = i.ComputeInstanceGroup,
                                        CreatedDate = i.CreatedDate,
                                        Description = i.Description,
                                        Id = i.Id,
                                        MemoryMB = i.MemoryMB,
                                        Name = i.Name
                                    }).ToList();
        }

        /// <summary>
        /// Returns the subscription's resource groups from a repository opened for this call.
        /// </summary>
        public List<ResourceGroupInfo> GetSubscriptionResourceGroups(string subscriptionId)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                return (context.GetSubscriptionResourceGroups(subscriptionId));
            }
        }

        /// <summary>
        /// Expresses a core count in units of the smallest real-time instance. Example: smallest
        /// real-time instance has 2 cores, VM has 5, result is 5 / 2 = 2.
        /// </summary>
        public static int GetComputeCores(IVConnectOpsProviderRepository context, int cpuCores)
        {
            var min = context.GetComputeInstances().Where(i => i.Category == ObjectCategoryNames.RealTimeCI).Min(i => i.CPUCores);
            // A stored minimum of 0 is logged and treated as 1 so the division below cannot fail.
            if (min == 0)
            {
                EventLogLogger.LogWarning("No RealtimeCI minimum value stored during create new vm config data.");
                min = 1;
            }
            //  Rounds down.
            return cpuCores / min;
        }

        #region "VM Methods"

        /// <summary>
        /// Pages VM configs joined with their subscription for a grid. The query starts from all
        /// configs and is narrowed by the optional filters; `subscriptionId` only goes on to
        /// `MapVMInfo`.
        /// </summary>
        public QueryResult<VMInfoOut> GetVirtualMachines(string subscriptionId, string screenshotBase, string imageBase, string vmNameFilter, string userAccountFilter, string businessUnitFilter, Microsoft.WindowsAzure.Management.Models.Query gridOptions = null)
        {
            // Missing grid options mean default sort by VM name, ascending, and the default page
            // below.
            Microsoft.WindowsAzure.Management.Models.Query options = gridOptions ?? new Microsoft.WindowsAzure.Management.Models.Query();
            QueryResult<VMInfoOut> result = new QueryResult<VMInfoOut>();



            using (var context = _vConnectRepoFactory.Create())
            {
                // The query is built lazily. Filters and counts run against the database.
                IQueryable<VMConfigSubscription> query = context.GetAllVMConfigsWithSubscription();

                if (!string.IsNullOrWhiteSpace(userAccountFilter))
                {
                    // The user-account filter is an exact match on the subscription's admin id.
                    query = query.Where(vm => vm.Sub.AdminId == userAccountFilter);
                }

                if (!string.IsNullOrWhiteSpace(vmNameFilter))
                {
                    // Name filter is a substring match on the VM name.
                    query = query.Where(vm => vm.VMConfig.VMName.Contains(vmNameFilter));
                }

                // search within custom properties
                if (!string.IsNullOrWhiteSpace(businessUnitFilter))
                {
                    // Business unit matches when the raw custom-properties JSON contains the
                    // literal key text and, anywhere in the same text, the filter value.
                    query = query.Where(vm => vm.VMConfig.CustomPropertiesString.Contains(@"""Customer Program"":") && vm.VMConfig.CustomPropertiesString.Contains(businessUnitFilter));
                }

                // `totalCount` is taken before the grid's own filter, `filteredTotalCount` after
                // it.
                result.totalCount = query.Count();

                query = SortAndFilter(query, options);

                // Example: 120 rows pass the filters above, the grid filter leaves 40, and Skip 25
                // / Take 25 returns the last 15.
                result.filteredTotalCount = query.Count();

                // Defaults to the first 25 rows.
                query = query.Skip(options.Skip ?? 0).Take(options.Take ?? 25);

                var data = query.ToList();
                // Only the current page is mapped to output objects.
                result.items = MapVMInfo(data, subscriptionId, screenshotBase, imageBase, context);
            }

            return result;
        }

        /// <summary>
        /// Same filters as `GetVirtualMachines`, without business-unit filtering, sorting or
        /// paging. Every matching row is loaded and mapped.
        /// </summary>
        public QueryResult<VMInfoOut> GetAllVirtualMachines(string subscriptionId, string screenshotBase, string imageBase, string vmNameFilter, string userAccountFilter)
        {
            QueryResult<VMInfoOut> result = new QueryResult<VMInfoOut>();

            using (var context = _vConnectRepoFactory.Create())
            {
                IQueryable<VMConfigSubscription> query = context.GetAllVMConfigsWithSubscription();

                if (!string.IsNullOrWhiteSpace(userAccountFilter))
                {
                    query = query.Where(vm => vm.Sub.AdminId == userAccountFilter);
                }

                if (!string.IsNullOrWhiteSpace(vmNameFilter))
                {
                    query = query.Where(vm => vm.VMConfig.VMName.Contains(vmNameFilter));
                }

                // Total count of the filtered rows, also the number of items returned.
                result.totalCount = query.Count();

                var data = query.ToList();
                result.items = MapVMInfo(data, subscriptionId, screenshotBase, imageBase, context);
            }

            return result;
        }

        #region Tenant

        /// <summary>
        /// Returns one VM of a subscription by reusing the list mapper on a one-element list. The
        /// result is null if the mapper yields nothing.
        /// </summary>
        public VMInfoOut GetVirtualMachineTenant(string subscriptionId, int vmConfigId, string screenshotBase, string imageBase)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                // Config lookup is scoped to the subscription; the subscription row is looked up
                // separately.
                var vmConfig = context.GetVMConfig(subscriptionId, vmConfigId);
                var subscription = context.Subscriptions.FirstOrDefault(c => c.SubscriptionId == subscriptionId);

                // The `as` cast gives null if the returned object is not a `VMConfigData`.
                var virtualMachineData = new VMConfigSubscription()
                {
                    Sub = subscription,
                    VMConfig = vmConfig as VMConfigData
                };

                var virtualMachineDataList = new List<VMConfigSubscription>() { virtualMachineData };
                var result = MapVMInfo(virtualMachineDataList, subscriptionId, screenshotBase, imageBase, context);
                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same as the id-based lookup, but finds the config by resource group and VM name.
        /// </summary>
        public VMInfoOut GetVirtualMachineTenantByName(string subscriptionId, string resourceGroup, string vmName, string screenshotBase, string imageBase)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                var vmConfig = context.GetVMConfig(subscriptionId, resourceGroup, vmName);
                var subscription = context.Subscriptions.FirstOrDefault(c => c.SubscriptionId == subscriptionId);

                var virtualMachineData = new VMConfigSubscription()
                {
                    Sub = subscription,
                    VMConfig = vmConfig as VMConfigData
                };

                var virtualMachineDataList = new List<VMConfigSubscription>() { virtualMachineData };
                var result = MapVMInfo(virtualMachineDataList, subscriptionId, screenshotBase, imageBase, context);
                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// Lists a subscription's VMs whose current state equals `state`. Both sides are compared
        /// as their integer values.
        /// </summary>
        public List<VMInfoOut> GetVirtualMachinesTenantByState(string subscriptionId, ResourceConfigState state, string screenshotBase, string imageBase)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                var query = context.GetAllVMConfigsWithSubscription(subscriptionId);

                var data = query.Where(q => (int)q.VMConfig.CurrentState == (int)state).ToList();
                return MapVMInfo(data, subscriptionId, screenshotBase, imageBase, context);
            }
        }

        #endregion

        /// <summary>
        /// Downloads a console screenshot for a vSphere VM as PNG bytes. It needs the screenshot
        /// license feature, a valid subscription and a VM the caller may see.
        /// </summary>
        public byte[] GetScreenShot(string subscriptionId, ScreenshotInput input)
        {
            // License check comes first, so an unlicensed install fails before any lookup.
            VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectLicenseManager.Features.Names.Screenshots);

            AssertSubscriptionId(subscriptionId);

            IVSphereConnectionData vsphereConnectionVmware = null;

            int size;

            string uniqueId = string.Empty;
            string vmName = string.Empty;
            using (var context = _vConnectRepoFactory.Create())
            {
                // Resolves the VM and its connection, with the same admin/subscription rules as
                // `GetVirtualMachineDetails`.
                var vmDetail = GetVirtualMachineDetails(context, input.VMConfigId, IsAdmin, subscriptionId);
                vsphereConnectionVmware = vmDetail.Connection;
                uniqueId = vmDetail.VMUniqueId;

                // Screenshots exist only on vSphere connections. Missing or other connections
                // throw.
                if (vsphereConnectionVmware == null || vsphereConnectionVmware.ConnectionType != ConnectionTypeEnum.VSphere)
                {
                    throw new NotSupportedException(ErrorMessages.VMScreenshotIsOnlyAvailableInVMWare);
                }

                //  Use the uniqueId from the data, if available.  No need to query vCenter.
                if (string.IsNullOrEmpty(uniqueId))
                {
                    //  We must have hit a scenario where we discovered the VM in the vConnectOps UI rather than using the PowerShell cmdlets.
                    var runtimeData = VMRuntimeCache.TryGetVMRuntimeData(_vConnectRepoFactory, input.VMConfigId);
                    // Without a stored unique id or cached runtime data there is no VM id to ask
                    // for, so an empty array is returned.
                    if (runtimeData == null)
                    {
                        return new byte[0];
                    }
                    uniqueId = runtimeData.VMId;
                }
                else
                {
                    // The stored unique id is colon-separated. Its third segment is the VM id used
                    // in the download path; fewer than three segments would throw here.
                    uniqueId = uniqueId.Split(':')[2];
                }
            }

            // Only host and port of the connection's server URL are kept. The path is replaced by
            // the screenshot location with the requested width and height.
            Uri uri = new Uri(vsphereConnectionVmware.HostServerUrl);
            string host = uri.Host + ":" + uri.Port;
            string fileDownload = string.Format("https://{0}/folder/vm/{1}/screenshot.png?w={2}&h={3}", host, uniqueId, input.Width, input.Height);

            WebRequest req = WebRequest.Create(fileDownload);

            // Authenticates with the connection's stored user name and password.
            req.Credentials = new NetworkCredential(vsphereConnectionVmware.UserName, vsphereConnectionVmware.Password);

            var resp = req.GetResponse();
            // The buffer size is the response's declared content length.
            int toReadBytes = (int)resp.ContentLength;
            byte[] reading = new byte[toReadBytes];
            //  Must start at the beginning of the byte array after reading first byte off the response.
            size = 0;
            int readBytes;
            using (var stream = resp.GetResponseStream())
            {
                // Reads into the buffer at the current offset until the declared length is
                // reached. A zero-byte read ends the loop early and returns the buffer as filled
                // so far.
                do
                {
                    // Reads data from the stream
                    readBytes = stream.Read(reading, size, toReadBytes - size);
                    //  Just in case, make sure we aren't at the end of the reader stream : - )
                    if (readBytes == 0) break;
                    size = size + readBytes;
                    // Receiving more than the declared length throws.
                    if (size > toReadBytes) throw new Exception("Too much downloaded!!!");
                }
                //  Must ensure marker is precisely to the end of the stream, or exit.
                while (size != toReadBytes);

                return reading;
            }

        }

        /// <summary>
        /// Loads a resource command's parameter definition, either stripped of secure values or
        /// converted for user input.
        /// </summary>
        public ParamDef GetVMCustomCommandParameters(int commandId, bool isForUserInput = true)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                ParamDef result = null;
                var command = context.ResourceCommands.FirstOrDefault(commandData => commandData.CommandId == commandId);
                // Unknown command ids throw `SelbeLixOpError`.
                if (command == null)
                {
                    throw new SelbeLixOpError(ErrorMessages.ResourceCommand.NotFound);
                }
                // The stored definition is read with its encryption flag.
                var paramDef = ParamDefHelper.GetParamDef(command.ParamDefJson, command.IsEncrypted);

                // `isForUserInput` false returns the definition with secure strings sanitized.
                // True converts it to the input form with no preset values.
                if (!isForUserInput)
                {
                    result = ParamDefHelper.SanitizeSecureString(paramDef);
                }
                else
                {
                    result = ParamDefHelper.ConvertParamDefToUserInput(paramDef, null);
                }

                return result;
            }
        }

        /// <summary>
        /// Resolves a VM config and its vSphere connection. Admins may reach any VM. Others only
        /// reach VMs of `currentSubscriptionId`; a mismatch throws `UnauthorizedAccessException`.
        /// </summary>
        private static VirtualMachineDetails GetVirtualMachineDetails(IVConnectRepository context, int vmConfigId, bool isAdmin, string currentSubscriptionId)
        {
            IVMConfigData vmConfig;
            // Admins look up by id alone (`Single` throws if absent) and adopt that config's
            // subscription, so the ownership check below passes for them.
            if (isAdmin)
            {
                vmConfig = context.VMConfigDatas.Single(v => v.Id == vmConfigId);
                currentSubscriptionId = vmConfig.SubscriptionId;
            }
            else
            {
                // Non-admins go through the subscription-scoped lookup.
                vmConfig = context.GetVMConfig(currentSubscriptionId, vmConfigId);
            }

            if (vmConfig.SubscriptionId != currentSubscriptionId)
            {
                throw new UnauthorizedAccessException();
            }

            // Pool, folder and root path are derived from the config by the helper. The connection
            // is fetched by the connection id it reports.
            var vmDetails = VirtualMachineDetailsHelper.GetVMDetails(vmConfig);
            var vsphere = context.GetVSphereConnection(vmDetails.ConnectionId);

            return new VirtualMachineDetails
            {
                VMName = vmConfig.VMName,
                VMUniqueId = vmConfig.UniqueId,
                SubscriptionId = vmConfig.SubscriptionId,
                ResourcePoolName = vmDetails.ResourcePoolName,
                FolderName = vmDetails.FolderName,
                RootFolderPath = vmDetails.RootFolderPath,
                Connection = vsphere
            };
        }

        /// <summary>
        /// Builds a console URL for a VM. It checks access and the requested IP, signs a token with
        /// the VM's login details, posts it to the console gateway, and turns the returned auth
        /// token into a client URL. Errors in the IP checks and the gateway call are written to the
        /// call log before throwing.
        /// </summary>
        public string GetVMConsoleConnectUrl(IVConnectRepository context, string subscriptionId, GuacamoleProperties properties, string currentUsername)
        {
            // Looks up runtime data by config id. Non-admins may only reach VMs of their own
            // subscription.
            var vmConfig = context.GetVMRuntimeData(properties.VMConfigId);
            if (!IsAdmin && vmConfig.VMConfig.SubscriptionId != subscriptionId)
            {
                throw new UnauthorizedAccessException();
            }
            // Gateway secret, URL, domain key list and integration properties all come from one
            // group of app settings. Missing keys read as null.
            var appSettings = context.GetAppSettings(AppSettingKeys.GuacamoleSettings).ToList();

            string guacamoleSecretKey = GetAppSettingValue(appSettings, GuacamoleSettingsKeys.GuacamoleSecretKey);
            string guacamoleUrl = GetAppSettingValue(appSettings, GuacamoleSettingsKeys.GuacamoleUrl);
            string rdpDomain = GetAppSettingValue(appSettings, GuacamoleSettingsKeys.RdpDomain);

            // The header is signed with HMAC-SHA256 using the secret key; see
            // `GetSigningCredentials`.
            JwtHeader header = new JwtHeader(GetSigningCredentials(guacamoleSecretKey));

            // Random non-negative id that names this connection in the token and in the returned
            // URL.
            var dataId = GetRandomConnectionId().ToString();

            // With no protocol requested, a guest family containing the RDP protocol name picks
            // RDP, anything else SSH. The choice is lowercased.
            if (string.IsNullOrEmpty(properties.Protocol))
                properties.Protocol = (vmConfig.GuestFamily.ToLower().Contains(GuacamoleProtocols.RDPString) ? GuacamoleProtocols.RDPString : GuacamoleProtocols.SSHString).ToLower();

            string security = properties.Security;
            string ignoreCert = properties.IgnoreCert;

            // Security and ignore-cert settings fall back to the JSON dictionary in the
            // integration-properties app setting, one at a time, only where the request left them
            // empty.
            if (string.IsNullOrEmpty(security) || string.IsNullOrEmpty(ignoreCert))
            {
                var integrationPropertiesJson = GetAppSettingValue(appSettings, GuacamoleSettingsKeys.GuacamoleIntegrationProperties);
                var integrationProperties = string.IsNullOrEmpty(integrationPropertiesJson) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(integrationPropertiesJson);

                if (integrationProperties != null && string.IsNullOrEmpty(security))
                    integrationProperties.TryGetValue(GuacamoleProperties.Fields.Security, out security);

                if (integrationProperties != null && string.IsNullOrEmpty(ignoreCert))
                    integrationProperties.TryGetValue(GuacamoleProperties.Fields.IgnoreCert, out ignoreCert);
            }

            // These are written to the runtime data's custom properties, possibly as null, so
            // `GetPayloadData` can read them by key.
            vmConfig.SetCustomProperty(GuacamoleProperties.Fields.Security, security);
            vmConfig.SetCustomProperty(GuacamoleProperties.Fields.IgnoreCert, ignoreCert);

            // don't override VM custom properties
            if (!string.IsNullOrEmpty(properties.UserName))
                vmConfig.SetCustomProperty(GuacamoleProperties.Fields.Username, properties.UserName);
            // The password is stored through the overload with a third argument of true; the user
            // name is not.
            if (!string.IsNullOrEmpty(properties.Password))
                vmConfig.SetCustomProperty(GuacamoleProperties.Fields.Password, properties.Password, true);

            var logRep = new CallLogsRepository((VConnectDataContext)context);

            // Changing the IP and title should be removed when the CallerIP is added to supplied properties.
            // Validating on title doesn't make since since the only time it can be another title is when there are multiple IPAddresses assigned.
            // properties.IPAddress can only be one value after being set by the Url.
            if (!string.IsNullOrEmpty(vmConfig.IpAddress))
            {
                // The requested IP must equal one of the VM's comma-separated addresses exactly.
                // Otherwise the call is logged and rejected.
                if (!vmConfig.IpAddress.Split(',').Contains(properties.IPAddress))
                {
                    string err1 = $"VM {vmConfig.VMConfig.VMName} has no assigned IP address(es).";
                    logRep.AddCallLog(subscriptionId, currentUsername, CallLogTypes.API_EXCEPTION, vmConfig.ComputerName, string.Format(ErrorMessages.FailedOperation, err1));
                    throw new SelbeLixOpError(err1);
                }
            }
            else
            {
                // A VM with no recorded IP address is rejected the same way.
                string err1 = $"VM {vmConfig.VMConfig.VMName} does not contain a network connection.";
                logRep.AddCallLog(subscriptionId, currentUsername, CallLogTypes.API_EXCEPTION, vmConfig.ComputerName, string.Format(ErrorMessages.FailedOperation, err1));
                throw new SelbeLixOpError(err1);
            }

            // Builds the claims from the connection id, target IP, protocol and login fields, then
            // serializes the signed token.
            JwtPayload payload = GetPayloadData(dataId, properties.IPAddress, properties.Protocol, vmConfig, rdpDomain);
            JwtSecurityToken secToken = new JwtSecurityToken(header, payload);
            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            String token = handler.WriteToken(secToken);

            // Posts the token to the gateway and blocks for the response.
            var response = GetHttpResponse(token, guacamoleUrl);

            // The body is read before the status check so a failure message can be logged and
            // thrown.
            var responseString = response.Content.ReadAsStringAsync().Result;

            if (!response.IsSuccessStatusCode)
            {
                logRep.AddCallLog(subscriptionId, currentUsername, CallLogTypes.API_EXCEPTION, vmConfig.ComputerName, string.Format(ErrorMessages.FailedOperation, responseString));
                throw new SelbeLixOpError(responseString);
            }

            // Success bodies must carry an auth token; see `CreateConsoleConnectUrl`.
            return CreateConsoleConnectUrl(responseString, dataId, guacamoleUrl);
        }

        /// <summary>
        /// Random connection id from a cryptographic generator.
        /// </summary>
        private static int GetRandomConnectionId()
        {
            var bytes = new byte[4];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // Masking with `int.MaxValue` clears the sign bit, so the id is always between 0 and
            // `int.MaxValue`.
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }

        private static SigningCredentials GetSigningCredentials(string secretKey)
        {
            // The secret is taken as UTF-8 bytes for a symmetric HMAC-SHA256 key.
            var key = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(secretKey));
            return new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
        }

        /// <summary>
        /// Builds the token claims: issued-at now, expiry two hours later, connection id, target
        /// host and protocol, plus login fields named in `rdpDomain`.
        /// </summary>
        private static JwtPayload GetPayloadData(string dataId, string ipAddress, string protocolName, IVMRuntimeData vmConfig, string rdpDomain)
        {
            var payload = new JwtPayload
            {
                { "iat", DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
                { "exp", DateTimeOffset.UtcNow.AddHours(2).ToUnixTimeSeconds() },
                { "caid", dataId },
                { "hostname", ipAddress },
                { "protocol", protocolName }
            };

            // `rdpDomain` is a comma-separated list of claim names. Each becomes a claim valued
            // from the VM's custom properties.
            if (!string.IsNullOrEmpty(rdpDomain))
            {
                var domains = rdpDomain.Split(',');
                foreach (var domain in domains)
                {
                    var keyValuePair = domain;
                    // A name containing the user-name field (case-insensitive) is filled from the
                    // stored user name, and omitted when that is empty.
                    if (keyValuePair.ToLower().Contains(GuacamoleProperties.Fields.Username.ToLower()))
                    {
                        if (!string.IsNullOrEmpty(vmConfig.GetCustomProperty(GuacamoleProperties.Fields.Username)))
                        {
                            payload.Add(keyValuePair, vmConfig.GetCustomProperty(GuacamoleProperties.Fields.Username));
                        }
                    }
                    else if (keyValuePair.ToLower().Contains(GuacamoleProperties.Fields.Password.ToLower()))
                    {
                        // Likewise for the password field: omitted when no password is stored.
                        if (!string.IsNullOrEmpty(vmConfig.GetCustomProperty(GuacamoleProperties.Fields.Password)))
                        {
                            payload.Add(keyValuePair, vmConfig.GetCustomProperty(GuacamoleProperties.Fields.Password));
                        }
                    }
                    else
                    {
                        // Any other name is valued from the custom property of the same name, even
                        // when that is null. A name repeated in the list, or equal to a fixed
                        // claim, makes `Add` throw.
                        payload.Add(keyValuePair, vmConfig.GetCustomProperty(keyValuePair));
                    }
                }
            }

            return payload;
        }

        /// <summary>
        /// Posts the token as a form field to the gateway's JSON auth endpoint and blocks on the
        /// result.
        /// </summary>
        private static HttpResponseMessage GetHttpResponse(string encodedString, string guacamoleUrl)
        {
            try
            {
                var client = new HttpClient();
                var values = new Dictionary<string, string> { { GuacamoleProperties.Fields.Token, encodedString } };
                var content = new FormUrlEncodedContent(values);
                // `.Result` wraps failures in an `AggregateException`, so the catch below reports
                // the inner exception's message when there is one.
                return client.PostAsync(guacamoleUrl + FrameworkConstants.GuacJsonAuthUri, content).Result;
            }
            catch (Exception ex)
            {
                throw new SelbeLixOpError(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }
        }

        /// <summary>
        /// Appends the auth-token path to the gateway URL, parses the response JSON, and formats
        /// the client URL with the connection id and returned token.
        /// </summary>
        private static string CreateConsoleConnectUrl(string responseString, string dataId, string guacamoleUrl)
        {
            guacamoleUrl += FrameworkConstants.GuacAuthToken;
            dynamic json = JsonConvert.DeserializeObject(responseString);
            // A response without `authToken` throws rather than yielding a URL with an empty
            // token.
            if (json.authToken == null)
                throw new SelbeLixOpError("ERROR: Auth token was missing from response.");
            string authToken = json.authToken;

            return string.Format("{0}#/client/{1}?token={2}&clientId={3}&shareToken={4}", guacamoleUrl, dataId, authToken, FrameworkConstants.GuacDataSourceUri, FrameworkConstants.GuacNamespaceUri);
        }

        /// <summary>
        /// Sorting and Filtering
        /// </summary>
        /// <param name="query">IQueryable query to append sorting and filtering into</param>
        /// <param name="gridOptions">Sort and Filter Values from RadGridView</param>
        /// <returns></returns>
        public IQueryable<VMConfigSubscription> SortAndFilter(IQueryable<VMConfigSubscription> query, Microsoft.WindowsAzure.Management.Models.Query gridOptions)
        {
            // Resolves the grid column to an entity path. Unknown columns throw; see
            // `GetSortPropertyName`.
            string sortProperty = GetSortPropertyName(gridOptions);
            // Only a direction equal to `FSortDirections.DESC` after lowercasing sorts descending.
            // Null or any other value sorts ascending.
            if (gridOptions.SortDirection != null && gridOptions.SortDirection.ToLower() == FSortDirections.DESC)
            {
                // Dynamic LINQ parses the string, for example "VMConfig.VMName descending".
                query = query.OrderBy($"{sortProperty} descending");
            }
            else
            {
                query = query.OrderBy($"{sortProperty} ascending");
            }

            // filter name property.
            if (!string.IsNullOrEmpty(gridOptions.Filter))
            {
                // The grid filter is a substring match on VM name, applied after sorting.
                query = query.Where(vm => vm.VMConfig.VMName.Contains(gridOptions.Filter));
            }

            return query;
        }

        /// <summary>
        /// Sorting mappings from frontend to backend entities.
        /// </summary>
        /// <param name="gridOptions"></param>
        /// <returns></returns>
        private static string GetSortPropertyName(Microsoft.WindowsAzure.Management.Models.Query gridOptions)
        {
            // Complete mapping of user grid table names to actual db entity names
            var sortPropertyMap = new Dictionary<string, string>
            {
                {Constants.VMNameUIProp, $"{Constants.VMConfigProp}.{Constants.VMNameProp}" },
                {Constants.HostingPhysicalServerUIProp, $"{Constants.VMConfigProp}.{Constants.VMConfigCustomPropertiesStringProp}" },
                {Constants.PublicIpAddressUIProp, $"{Constants.VMConfigDataVMRuntimeProp}.{Constants.IpAddressProp}" },
                {Constants.IpGeographyUIProp, $"{Constants.VMConfigDataVMRuntimeProp}.{Constants.VMConfigCustomPropertiesStringProp}" },
                {Constants.OperatingSystemUIProp, $"{Constants.VMConfigDataVMRuntimeProp}.{Constants.GuestFullNameProp}" },
                {Constants.AdminEmailUIProp, $"{Constants.SubUIProp}.{Constants.AdminIdProp}" },
                {Constants.EnabledUIProp, $"{Constants.VMConfigProp}.{Constants.CurrentStateProp}" },
            };

            // An empty sort column defaults to the VM name column.
            string sortProperty = gridOptions.SortProperty;
            if (string.IsNullOrWhiteSpace(sortProperty))
            {
                sortProperty = Constants.VMNameUIProp;
            }

            // Columns not in the map throw `ApplicationException` with the column name appended.
            if (!sortPropertyMap.ContainsKey(sortProperty))
            {
                throw new ApplicationException(Constants.SortPropertyMappingNotFoundForGivenProperty + sortProperty);
            }

            // Columns mapped to a custom-properties string sort by the raw JSON text.
            return sortPropertyMap[sortProperty];
        }

        /// <summary>
        /// Delegates to a non-admin `NetworksService` that creates or fetches the resource config,
        /// using a repository created from the given factory.
        /// </summary>
        public IResourceConfigData CreateResourceConfig(string subscriptionId, NetworkInput input, string currentUserName, IVConnectRepositoryFactory repositoryFactory)
        {
            var networksService = new NetworksService(repositoryFactory, false);
            return networksService.CreateOrGetResourceConfig(input, subscriptionId, repositoryFactory.Create());
        }

        /// <summary>
        /// Validates and stores a new VM config created from a template. It enforces the license VM
        /// count, name uniqueness, template parameters, subscription quota and memory slider limit.
        /// It invalidates the VM cache when a config is added.
        /// </summary>
        public IVMConfigData CreateVMConfig(string subscriptionId, CreateVMConfigInput input, string currentUserName, IVConnectRepository context)
        {
            // Counts VMs not deleted and not on Aws. The license check gets that count plus one
            // for this VM; example: 49 existing means 50 is checked.
            var maxCount = context.GetAllVMConfigs().Count(p => p.CurrentState != ResourceConfigState.Deleted && p.ConnectionType != ConnectionTypeEnum.Aws);       // AWS platform VMs don't count
            string vmName;
            try
            {
                VConnectLicenseManager.CheckVMCountQuota(maxCount + 1);

                // Name clashes are checked in the database and then on vCenter; see
                // `VMNameAlreadyExists`.
                if (VMNameAlreadyExists(new ValidateVMNameInput
                {
                    SubscriptionId = subscriptionId,
                    ConnectionId = input.ConnectionId,
                    VMName = input.VMName,
                }, context))
                {
                    throw new SelbeLixOpError(ErrorMessages.VMNameAlreadyExists);
                }

                // Requires `VMTemplateId` to have a value.
                IVSphereVMTemplateDefData vmTemplateDef = context.GetVMTemplateDef(input.VMTemplateId.Value);

                var templateParamSpec = context.GetVMTemplateParamSpec(vmTemplateDef.VMTemplateId);

                // Supplied parameter values are sanitized against the template and its parameter
                // spec before use.
                var sanitizedParamValues = ParamDefHelper.GetSanitizedParamValues(vmTemplateDef, input.TemplateParamValues, templateParamSpec);

                var quotaUsage = context.GetSubscriptionQuotaUsage(subscriptionId);
                // Quota and slider checks run when tenants see the CPU/memory fields, or when a
                // compute instance was chosen anyway.
                if (!context.IsHideCpuAndMemoryInputFieldForTenants() || input.ComputeInstanceId != 0)
                {
                    var computeInstance = context.GetComputeInstance(input.ComputeInstanceId);
                    int cpus = computeInstance.CPUCores;
                    long memory = computeInstance.MemoryMB;
                    // Disk size for the quota check comes from the template's default OS disk size
                    // property.
                    int disksize = vmTemplateDef.GetCustomProperty(CustomPropNames.Def.DefaultOSDiskSizeMB).TryParseInt();

                    string message;
                    // Checks one more VM with this CPU, memory and disk against the subscription's
                    // limits.
                    if (!quotaUsage.IsWithinLimits(cpus, memory, 1, disksize, out message))
                    {
                        throw new SelbeLixOpError(string.Format(ErrorMessages.SubscriptionQuota.WarningLimitsExceeded, message));
                    }

                    // A memory slider value may not exceed the chosen instance's memory. Example:
                    // instance has 4096 MB and slider asks 8192, so the create is rejected.
                    var memSliderValue = sanitizedParamValues.Values.FirstOrDefault(v => v.Name == Constants.MemSlider);
                    if (memSliderValue != null)
                    {
                        var proposedMemValue = memSliderValue.Value.TryParseInt();
                        if (proposedMemValue > memory)
                            throw new SelbeLixOpError($"MemSlider {proposedMemValue} cannot be greater than max memory available {memory} for this new vm config");
                    }
                }
                else
                {
                    input.ComputeInstanceId = context.GetComputeInstance(0, 0, null).Id; //get non-windows generic CI to set up for vconnectcosts
                }

                // Sanitized values replace the caller's before the config is stored.
                input.TemplateParamValues = sanitizedParamValues;
                var result = context.AddVMConfig(subscriptionId, input, quotaUsage, currentUserName);
                // The cache is invalidated only when the repository returned a config.
                if (result != null)
                {
                    SubscriptionConfigUpdater.InvalidateVMConfigCache(subscriptionId);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including the errors thrown above, is logged and rethrown as
                // SelbeLixOpError carrying only the message.
                var logRep = new CallLogsRepository((VConnectDataContext)context);
                logRep.AddCallLog(subscriptionId, currentUserName, CallLogTypes.API_EXCEPTION, input.VMName,
                                string.Format(ErrorMessages.FailedOperation, ex.Message));
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Opens a repository for this call and runs the database-then-vCenter name check.
        /// </summary>
        public bool IsVMNameInUse(ValidateVMNameInput input)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                return VMNameAlreadyExists(input, context);
            }
        }

        /// <summary>
        /// Valid when the configured pattern matches. Unless the pattern is anchored, a match
        /// anywhere in the name counts.
        /// </summary>
        public bool IsVMNameValid(ValidateVMNameInput input)
        {
            bool isValid = true;

            var match = Regex.Match(input.VMName, VConnectApiConfiguration.VMNameRegEx);
            if (!match.Success)
                isValid = false;
            return isValid;
        }

        /// <summary>
        /// Decides whether a VM name is taken for the subscription's placement: first among stored
        /// configs, then on vCenter if no stored config clashes.
        /// </summary>
        private static bool VMNameAlreadyExists(ValidateVMNameInput input, IVConnectRepository context)
        {
            var subscription = context.GetSubscriptionData(input.SubscriptionId);

            bool exists = false;
            // Candidate configs with this name; the next line keeps those on the requested
            // connection.
            var vmsWithName = context.GetVMConfigsWithName(input.VMName, input.ConnectionId).ToList();

            var vmsInSameConnection = vmsWithName.Where(v => v.ConnectionId == input.ConnectionId).ToList();
            bool checkAllConnectionTypes = true;
            // With per-tenant resource pools and same-connection matches, a clash needs the same
            // pool and folder as the subscription. vCenter is then asked about this connection
            // type only.
            if (vmsInSameConnection.Count() != 0 && context.IsCreateResourcePoolPerTenant())
            {
                exists = vmsInSameConnection.Any(v => v.GetCustomProperty(CustomPropNames.CiColumnNames.ResourcePoolName) == subscription.ResourcePoolName && v.GetCustomProperty(CustomPropNames.CiColumnNames.FolderName) == subscription.FolderName);
                checkAllConnectionTypes = false;
            }
            else
            {
                // Otherwise any stored config with the name in the subscription's folder counts as
                // a clash, and vCenter is asked across all connection types.
                exists = vmsWithName.Any(v => v.GetCustomProperty(CustomPropNames.CiColumnNames.FolderName) == subscription.FolderName);
            }
            // If VM config doesn't have the vm object,check vCenter
            if (!exists)
            {
                // Builds a client for the connection at the subscription's pool and folder
                // location.
                IVSphereConnectionData vsphereConn = context.GetVSphereConnection(input.ConnectionId);
                var vMLocation = new VMwareVMLocation(subscription.ResourcePoolName, subscription.FolderName, subscription.RootFolderPathForVMFolders);
                var vsClient = new SimpleClient.VSphereClient(vsphereConn, vMLocation);
                var vcResult = vsClient.IsVMNameInUse(input.VMName, checkAllConnectionTypes);
                // A failed vCenter query throws with its message instead of treating the name as
                // free.
                if (vcResult.IsSuccess)
                {
                    exists = (bool)vcResult.Result;
                }
                else
                {
                    throw new SelbeLixOpError(ErrorMessages.VSphere.ErrorConnecting + vcResult.Message);
                }
            }
            return exists;
        }

        /// <summary>
        /// Checks the subscription's update permission, then runs the update in the same
        /// repository.
        /// </summary>
        public VMConfigDataInfo UpdateVMConfig(string subscriptionId, UpdateVMConfigInput input, ICallLogData callLogInput = null)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, VMLinkType.Update);
                return UpdateVMConfig(context, subscriptionId, input, callLogInput);
            }
        }

        /// <summary>
        /// Applies a resource-group move, hot resize, custom size or instance change to a VM
        /// config. It enforces size limits and quota for non-admins, reconfigures the VM, opens a
        /// new usage row when the VM changed, and marks the call log.
        /// </summary>
        public VMConfigDataInfo UpdateVMConfig(IVConnectRepository context, string subscriptionId, UpdateVMConfigInput input, ICallLogData callLogInput = null)
        {
            var logRep = new CallLogsRepository((VConnectDataContext)context);

            try
            {
                // Loads the config with its compute instance and runtime data by id, then checks
                // it belongs to `subscriptionId`.
                var vmConfig = context.VMConfigDatas.Include(Constants.VMConfigComputeInstanceProp).Include(DataContractConstants.VMRuntimeData).FirstOrDefault(configData => configData.Id == input.VmConfigDataId);
                if (vmConfig == null)
                {
                    throw new SelbeLixOpError(ErrorMessages.ObjectWithIdNotFound + input.VmConfigDataId);
                }

                if (vmConfig.SubscriptionId != subscriptionId)
                {
                    throw new UnauthorizedAccessException();
                }

                // A group-only change saves the new group and returns at once, without quota
                // checks or a vCenter call. If the group is unchanged, the request continues
                // through the full path below.
                if (input.IsUpdateResourceGroupOnly)
                {
                    if (vmConfig.ResourceGroupId != input.ResourceGroupId)
                    {
                        if (callLogInput != null)
                            logRep.UpdateCallLog(callLogInput.TrackingId, false);
                        vmConfig.ResourceGroupId = input.ResourceGroupId;
                        context.SaveChanges();

                        var groupResult = new VMConfigDataInfo(vmConfig);
                        return groupResult;
                    }
                }

                // Hot updates give explicit cores and memory: reuse an instance of that size from
                // any group or create a custom one, then treat it as the requested instance.
                if (input.IsHotUpdate)
                {
                    var computeInstance = context.GetComputeInstance(input.CPUCores, input.MemoryMB, null);
                    if (computeInstance == null)
                    {
                        computeInstance = context.AddCustomComputeInstanceIfNotExists(input.CPUCores, input.MemoryMB);
                    }
                    input.ComputeInstanceId = computeInstance.Id;
                }

                var oldComputeInstance = vmConfig.ComputeInstance;
                var quotaUsage = context.GetSubscriptionQuotaUsage(subscriptionId);

                ComputeInstanceData computeInstance2 = new ComputeInstanceData();
                // Custom sizes must stay within the app-setting maxima for cores and memory.
                // Otherwise an instance is taken from the group tied to the VM's connection type,
                // or a custom one is created.
                if (input.IsCustomComputeInstance)
                {
                    if (context.GetCpuCoresMaximumValue(context.AppSettings.FirstOrDefault(a => a.Key == ConfigKeyNames.Host.DefaultMaxValueOfCpuCores)) < input.CPUCores ||
                        context.GetMemorySliderMaximumValue(context.AppSettings.FirstOrDefault(a => a.Key == ConfigKeyNames.Host.DefaultMaxValueOfMemoryMB)) < input.MemoryMB)
                    {
                        throw new SelbeLixOpError(string.Format(ErrorMessages.ChooseComputeInstanceInLimits));
                    }
                    var cigRow = context.GetComputeinstanceGroupFromConenctionType(vmConfig.ConnectionTypeString);
                    var cig = context.GetComputeInstance(input.CPUCores, input.MemoryMB, cigRow);
                    if (cig == null)
                    {
                        computeInstance2 = new ComputeInstanceData(context.AddCustomComputeInstanceIfNotExists(input.CPUCores, input.MemoryMB));
                    }
                    else
                    {
                        computeInstance2 = new ComputeInstanceData(cig);
                    }
                }
                else
                {
                    // Non-custom requests load the requested instance by id.
                    computeInstance2 = context.ComputeInstances.Find(input.ComputeInstanceId);
                }

                // An instance with 0 cores or 0 memory is rejected.
                if (computeInstance2.CPUCores == 0 || computeInstance2.MemoryMB == 0)
                {
                    throw new SelbeLixOpError(ErrorMessages.ConfigurationResourcePoolInvalidCPUMemory);
                }
                input.ComputeInstanceId = computeInstance2.Id;

                // Quota is checked on the change only. Example: 2 cores / 4096 MB to 4 cores /
                // 8192 MB checks +2 cores and +4096 MB; a downsize gives negative deltas.
                var cpuDelta = computeInstance2.CPUCores - oldComputeInstance.CPUCores;
                var memDelta = computeInstance2.MemoryMB - oldComputeInstance.MemoryMB;
                var existingRawUsage = context.GetLastRawUsage(vmConfig.Id);
                // The last usage row's disk size carries over to the new row, 0 when there is
                // none.
                var existingSize = existingRawUsage?.DiskSizeMB ?? 0;

                string message;
                // changing the compute instance to smaller will be ok even if quota is exceeded.
                // non-admins can't reduce quota further if it has exceeded the quota.
                if (!IsAdmin && !quotaUsage.IsWithinLimits(cpuDelta, memDelta, 0, 0, out message))
                {
                    throw new SelbeLixOpError(string.Format(ErrorMessages.WarningSubscriptionQuotaExceeded, message));
                }

                // True only when the compute instance or the name changed. A group change alone is
                // saved there but returns false.
                var updated = UpdateVMConfig(context, input, vmConfig);

                if (updated)
                {
                    if (callLogInput != null)
                        logRep.UpdateCallLog(callLogInput.TrackingId, false);

                    // Compute cores in units of the smallest real-time instance; see
                    // `GetComputeCores`.
                    var computeCores = GetComputeCores(context, computeInstance2.CPUCores);

                    var newUsageData = new RawUsageData
                    {
                        VMConfigId = vmConfig.Id,
                        ComputeInstanceName = computeInstance2.Name,
                        ComputeCores = computeCores,
                        AllocatedCPUCores = vmConfig.ComputeInstance.CPUCores,
                        AllocatedMemoryMB = vmConfig.ComputeInstance.MemoryMB,
                        DiskSizeMB = existingSize,
                        UsageStartTime = DateTime.UtcNow,
                        UsageEndTime = null
                    };
                    // Closes the open usage rows and starts a new one at the current time.
                    UpdateLastRawUsageAndAddNew(context, newUsageData);

                    SubscriptionConfigUpdater.InvalidateVMConfigCache(vmConfig.SubscriptionId);
                }

                var result = new VMConfigDataInfo(vmConfig);
                return result;
            }
            catch (Exception ex)
            {
                // A failure marks the call log as failed before it is rethrown as SelbeLixOpError.
                if (callLogInput != null)
                {
                    logRep.UpdateCallLog(callLogInput.TrackingId, true, ex.Message);
                }

                EventLogLogger.LogError($"Exception when updating VM - {ex.Message} {ex.StackTrace}");

                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Closes every open usage row of the VM (no end time) at the new row's start, then adds
        /// the new row and saves. It warns, but still adds, when there were none or more than one.
        /// </summary>
        public static void UpdateLastRawUsageAndAddNew(IVConnectRepository context, RawUsageData newUsageData)
        {
            var existingData = context.GetRawUsages(rd => rd.VMConfigId == newUsageData.VMConfigId && rd.UsageEndTime == null).ToList();
            // Zero or several open rows are logged as warnings; neither stops the add.
            if (existingData.Count == 0)
            {
                EventLogLogger.LogWarning("Tried to add a new raw usage based on existing, but there are no raw usage entries for vmConfigId:" + newUsageData.VMConfigId);
            }
            else if (existingData.Count > 1)
            {
                EventLogLogger.LogWarning("More than one raw usage entry found for vmConfigId:" + newUsageData.VMConfigId);
            }

            // end-date all usage entities
            if (existingData.Count >= 1)
            {
                foreach (var usage in existingData)
                {
                    usage.UsageEndTime = newUsageData.UsageStartTime;
                }
            }

            // The new row is always added, so after this call the VM has exactly one open row from
            // this path.
            context.AddRawUsage(newUsageData);
            context.SaveChanges();
        }

        /// <summary>
        /// Ends the VM's open usage at `endTime` without starting a new one. With no open row it
        /// only logs and returns.
        /// </summary>
        public static void UpdateLastRawUsage(IVConnectOpsProviderRepository context, int vmConfigId, DateTime endTime)
        {
            var existingData = context.GetRawUsages().Where(d => d.VMConfigId == vmConfigId && d.UsageEndTime == null).ToList();
            if (existingData.Count == 0)
            {
                EventLogLogger.LogWarning("Tried to add a new raw usage based on existing, but there are no raw usage entries for vmConfigId:" + vmConfigId);
                return;
            }
            else if (existingData.Count > 1)
            {
                EventLogLogger.LogWarning("More than one raw usage entry found for vmConfigId:" + vmConfigId);
            }

            // Only the first open row is closed when several exist.
            existingData[0].UsageEndTime = endTime;
            context.SaveChanges();
        }

        /// <summary>
        /// Applies resource group, compute instance and name changes to the config. If anything
        /// changed it reconfigures the VM on vCenter and saves only on success. Returns true only
        /// for instance or name changes.
        /// </summary>
        public bool UpdateVMConfig(IVConnectRepository context, UpdateVMConfigInput input, IVMConfigData data)
        {
            bool updated = false;
            bool resourceGroupUpdated = false;
            var oldComputeInstanceId = data.ComputeInstanceId;

            // CPU and memory sent to vCenter start as the current instance's values.
            var oldComputeInstance = context.ComputeInstances.Find(data.ComputeInstanceId);
            var oldCpuCount = oldComputeInstance.CPUCores;
            var oldMemCount = oldComputeInstance.MemoryMB;

            if (data.ResourceGroupId != input.ResourceGroupId)
            {
                data.ResourceGroupId = input.ResourceGroupId;
                resourceGroupUpdated = true;
            }

            // On an instance change, these variables take the new instance's CPU and memory, and
            // those values go to `ReconfigureVM`.
            if (oldComputeInstanceId != input.ComputeInstanceId)
            {
                updated = true;
                data.ComputeInstanceId = input.ComputeInstanceId;
                var newComputeInstance = context.ComputeInstances.Find(data.ComputeInstanceId);
                oldCpuCount = newComputeInstance.CPUCores;
                oldMemCount = newComputeInstance.MemoryMB;
            }
            // An empty new name leaves the name alone.
            if (!string.IsNullOrEmpty(input.NewVMName) && data.VMName != input.NewVMName)
            {
                data.VMName = input.NewVMName;
                updated = true;
            }

            // Any change, including a group-only one, goes through vCenter before saving.
            if (updated || resourceGroupUpdated)
            {
                data.LastConfigUpdatedTime = DateTime.UtcNow;
                var subscriptionData = context.Subscriptions.Single(s => s.SubscriptionId == data.SubscriptionId);
                IVSphereConnectionData vsphereConnVmware = context.GetVSphereConnection(data.ConnectionId);
                var vMlocation = new VMwareVMLocation(data, subscriptionData);
                var vsClient = new SimpleClient.VSphereClient(vsphereConnVmware, vMlocation);

                // UniqueId will be null for update of resource group only
                var result = vsClient.ReconfigureVM(data.VMName, input.NewVMName, data.UniqueId, oldCpuCount, oldMemCount);
                if (result.IsSuccess)
                {
                    context.SaveChanges();
                }
                else
                {
                    // On failure only the instance id is restored in memory before the error is
                    // logged and thrown. The changes are not saved.
                    data.ComputeInstanceId = oldComputeInstanceId;
                    EventLogLogger.LogError($"error updating vm name on vcenter for vm {data.VMName}: {result.Message}");
                    throw new Exception(result.Message);
                }
            }
            return updated;
        }

        /// <summary>
        /// Takes the subscription from the stored config itself, so the subscription match in the
        /// delegate always holds.
        /// </summary>
        public VMConfigDataInfo UpdateVMConfig(UpdateVMConfigInput input)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                var data = context.VMConfigDatas.Single(d => d.Id == input.VmConfigDataId);

                return UpdateVMConfig(context, data.SubscriptionId, input);
            }
        }

        /// <summary>
        /// Marks stored duplicates in a subscription as deleted: for each live config, another live
        /// config with the same name and no unique id is treated as the duplicate. Errors are
        /// logged, never thrown.
        /// </summary>
        public void RemoveDuplicateVcenterVmsForSubscription(string subscriptionId, string userName = "admin")
        {
            try
            {
                using (var context = _vConnectRepoFactory.Create())
                {
                    var vmConfigs = context.VMConfigDatas.Where(vm => vm.SubscriptionId == subscriptionId
                                                                    && (int)vm.CurrentState != (int)ResourceConfigState.Deleted).ToList();

                    // The count is re-read on each pass because the list is reloaded after every
                    // deletion.
                    for (int i = 0; i < vmConfigs.Count(); i++)
                    {
                        var vmToUpdate = vmConfigs.ElementAt(i);
                        // A failure for one VM is logged and the loop moves on.
                        try
                        {
                            // Picks the first other entry with the same name and a null UniqueId.
                            // Entries that carry a UniqueId are never marked here.
                            VMConfigData validVm = vmConfigs.FirstOrDefault(vm =>
                                                                vm.Id != vmToUpdate.Id
                                                                && vm.VMName == vmToUpdate.VMName
                                                                && vm.CurrentState != ResourceConfigState.Deleted
                                                                && vm.UniqueId == null);

                            //  If the data doesn't have a uniqueId it wasn't discovered from vCenter, so our duplicate check: VMName, CurrentState != Delete, and UniqueId null, passes.
                            if (validVm != null)
                            {
                                // Forces the duplicate into a finished deleted state and saves at
                                // once.
                                validVm.UpdatedByUser = userName;
                                //  Must force deletion.
                                validVm.OperationStatus = ResourceConfigOperationStatus.Succeeded;
                                validVm.DesiredState = ResourceConfigState.Deleted;
                                validVm.CurrentState = ResourceConfigState.Deleted;
                                // Last operation time is set to the smallest SQL datetime.
                                validVm.LastOperationTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                                context.SaveChanges();

                                // HACK: since we toggled the state in the db, we need to cleanup the timestamps in-memory to prevent the DB changes from being overwritten
                                // when the vm status updater picks up the vm
                                VMStatusUpdaterScheduledTask.RemoveFromAccessList(validVm);

                                // but changing the state in the db would cause the current loop to break because we are using the all config elements instead
                                vmConfigs = context.VMConfigDatas.Where(vm => vm.SubscriptionId == subscriptionId
                                                                    && (int)vm.CurrentState != (int)ResourceConfigState.Deleted).ToList();
                                // After reloading, the index steps back so the current position is
                                // examined again against the shrunken list.
                                i--;
                            }
                        }
                        catch (Exception ex)
                        {
                            EventLogLogger.LogError($"Error marking VM '{vmToUpdate.VMName}' for deletion. SubId:{subscriptionId}|{ex.Message}");
                        }
                    }
                    // Cache invalidation and the info log run once, after all configs were
                    // checked.
                    SubscriptionConfigUpdater.InvalidateVMConfigCache(subscriptionId);
                    EventLogLogger.LogInfo($"[Duplicate VMs] Completed removal of duplicate VMs for subscription:{subscriptionId}");
                }
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError($"Error removing duplicate VMs from subscription:{subscriptionId} - {ex.Message}");
            }
        }

        /// <summary>
        /// Queues a deployment that moves a vSphere VM to another subscription, into the default
        /// resource group of the target. Returns success with the deployment id in the message, or
        /// failure with an empty message.
        /// </summary>
        public CustomCommandResultOut MigrateVmBetweenSubscriptions(IVConnectRepository context, MigrateVmInput input, string userName)
        {
            // This lookup sits outside the try, so its failure propagates to the caller.
            var vmConfig = context.GetVMConfig(input.ExistingSubscriptionId, input.VmConfigDataId);
            bool ret;
            ISubscriptionData newSubscription;
            string message = string.Empty;
            ret = false;
            try
            {
                var vSphere = context.GetVSphereConnection(vmConfig.ConnectionId);
                newSubscription = context.GetSubscriptionData(input.NewSubscriptionId);
                // No unique id gives an array of three nulls, so the VM id is null. Otherwise the
                // third colon-separated segment is taken.
                var uniqueItems = string.IsNullOrEmpty(vmConfig.UniqueId) ? new string[3] : vmConfig.UniqueId.Split(':');
                var uniqueId = uniqueItems[2];
                // Current pool, folder and root path come from the VM's present subscription.
                var vmDetail = GetVirtualMachineDetails(context, vmConfig.Id, IsAdmin, vmConfig.SubscriptionId);

                // `folderName` holds the id of the target subscription's default resource group; a
                // missing group throws into the catch.
                var folderName = context.GetDefaultResourceGroup(input.NewSubscriptionId).Id;
                var templatesLocation = context.GetOperationTemplatesDir(vSphere.ConnectionId, ConnectionTypeEnum.VSphere);

                // The template carries source and target placement and the template file location.
                // It is turned into deployment data.
                var deployment = new DeploymentData(new MigrateVmBetweenSubscriptionsTemplate(vmConfig.VMName, vmConfig.ConnectionId, vmConfig.Id,
                                        uniqueId, newSubscription.SubscriptionId, newSubscription.AdminId, folderName, newSubscription.RootFolderPathForVMFolders, vmConfig.SubscriptionId, userName,
                                        vmDetail.ResourcePoolName, vmDetail.FolderName, vmDetail.RootFolderPath, templatesLocation, VConnectConstants.VCenterMigrateVMBetweenSubscriptionsTemplateFileName).GetDeploymentData());

                context.Deployments.Add(deployment);
                // The deployment runs later; this call only stores it.
                context.SaveChanges();

                message = string.Format("VM migration request was successfully submitted, deployment id: {0}.", deployment.DeploymentId);
                ret = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged with VM name, id and target subscription, and reported
                // through `IsSuccess` false.
                var logEntry = string.Format(ErrorMessages.VMMigrationCouldNotBeSubmitted, vmConfig.VMName, vmConfig.Id, input.NewSubscriptionId);
                EventLogLogger.LogError($"{logEntry}: {ex.Message}");
                ret = false;

            }

            return new CustomCommandResultOut
            {
                IsSuccess = ret,
                Message = message,
                Result = null, // cmdlet should parse deployment id from message for now
                ResultJson = null
            };
        }

        /// <summary>
        /// Value of the first setting with this key, or null when none matches.
        /// </summary>
        public string GetAppSettingValue(List<IAppSettingData> appSettings, string key)
        {
            var appSetting = appSettings.FirstOrDefault(setting => setting.Key == key);
            return appSetting?.Value;
        }
        #endregion

        /// <summary>
        /// Gives each parameter that has a data-source script the value and the options its script
        /// sets (run for the subscription and the user); a script that is missing, fails or sets
        /// nothing leaves its parameter as it was.
        /// </summary>
        public System.Threading.Tasks.Task UpdateParamsWithValueSetWith(string subscriptionId, ParamDef paramDef, IVConnectRepository context, string userName)
        {
            // Only parameters with a data-source script path are processed, one after another.
            var scriptsFolder = context.GetAdditionalSettings().ScriptsFolder;
            foreach (var parameter in paramDef.GetParamsDict().Values.Where(p => !string.IsNullOrEmpty(p.DataSourceOptions?.ScriptPath)))
            {
                var script = new SelbeLix.WAP.VConnect.Api.Extensions.InvokeParameterAdvancedOptionsScript(parameter.DataSourceOptions.ScriptPath, null, null, subscriptionId, userName, scriptsFolder);
                // A missing script file leaves the parameter unchanged.
                if (!script.IsScriptFileExist) continue;
                var result = ScriptExecutionHelper.ExecuteScriptOperation<SelbeLix.WAP.VConnect.Api.Extensions.ParameterDataSourceScriptResult>(_vConnectRepoFactory, script);
                var details = result.IsSuccess ? result.GetResult<SelbeLix.WAP.VConnect.Api.Extensions.ParameterDataSourceScriptResult>().Details : null;
                if (details == null) continue;
                // A null default from the script keeps the existing default. Options are replaced
                // only when the script returned some.
                parameter.DefaultValue = details.DefaultValue ?? parameter.DefaultValue;
                if (details.OptionValues != null) parameter.OptionValues = details.OptionValues;
            }
            // All work is done synchronously before this already-completed task is returned.
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
