/*
 * Records raw usage rows for VMs in the repository, where a row with a null end time counts as the
 * current one. AddRawUsageForNewConfigs creates a first row for each new VM config from its
 * compute instance, with zero disk size, and saves once at the end.
 * UpdateRawUsageForDiskOperations reads the current row for a VM, computes a new disk size from
 * the command's display name and its SizeInGB and DiskPath parameters, and hands the new row to
 * VirtualMachinesService.UpdateLastRawUsageAndAddNew.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas;

using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.Common;
using System;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    public class RawUsageHelper
    {
        public static void AddRawUsageForNewConfigs(IVConnectRepository context,
            IEnumerable<IVMConfigData> addedNewConfigs)
        {
            // All compute instances are loaded once and searched in memory for each config,
            // instead of querying per config.
            var computeInstances = context.ComputeInstances.ToList();

            foreach (var vmConfig in addedNewConfigs)
            {
                // The config's ComputeInstanceId must match a loaded instance; otherwise
                // FirstOrDefault yields null and reading CPUCores throws.
                var currentComputeInstance = computeInstances.Where(c => c.Id == vmConfig.ComputeInstanceId).FirstOrDefault();

                // ComputeCores comes from VirtualMachinesService, while AllocatedCPUCores keeps
                // the instance's own CPUCores value.
                int computeCores = VirtualMachinesService.GetComputeCores(context, currentComputeInstance.CPUCores);

                context.AddRawUsage(new RawUsageData
                {
                    VMConfigId = vmConfig.Id,
                    ComputeInstanceName = currentComputeInstance.Name,
                    ComputeCores = computeCores,
                    AllocatedCPUCores = currentComputeInstance.CPUCores,
                    AllocatedMemoryMB = currentComputeInstance.MemoryMB,
                    DiskSizeMB = 0,
                    UsageStartTime = DateTime.UtcNow,
                    UsageEndTime = null
                });
            }

            // One SaveChanges covers every row added in the loop; with an empty input nothing is
            // added and only the save runs.
            context.SaveChanges();
        }

        public static void UpdateRawUsageForDiskOperations(IVConnectRepository context,
            IVMConfigData vmConfig, int customCommandId, SelbeLix.WAP.Common.ParameterValues paramValues)
        {
            long currentDiskSizeMB;
            var customCommand = context.GetResourceCommand(customCommandId);

            var lastRawUsage = context.GetRawUsages(d => d.VMConfigId == vmConfig.Id && d.UsageEndTime == null).FirstOrDefault();
            // With no current usage row for the VM, nothing is recorded.
            if (lastRawUsage == null)
                return;

            var lastDiskSizeMB = lastRawUsage.DiskSizeMB;
            long noOfDisksOnShrink = 0;

            // SizeInGB is 0 for DeleteDisk or when the parameter is absent; the previous disk size
            // is 0 for AddDisk. The command name then decides how the two change the disk size.
            long sizeOfDiskInGbOnAdd = GetSizeOfParameterValue(customCommand.DisplayName, paramValues.Values);

            noOfDisksOnShrink = GetNoOfDisksOnShrink(vmConfig.Id, customCommand.DisplayName, paramValues.Values, context);

            currentDiskSizeMB = 0;

            var commandName = customCommand.DisplayName;
            if (commandName == VConnectConstants.VMDiskOperation.AddDisk)
            {
                // E.g. a last size of 2048 MB and SizeInGB 10 give 2048 + 10 * 1024 = 12288 MB.
                currentDiskSizeMB = (Convert.ToInt64(lastDiskSizeMB)) + (Convert.ToInt64(sizeOfDiskInGbOnAdd) * 1024);
            }
            else if (commandName == VConnectConstants.VMDiskOperation.ExpandDisk)
            {
                // The change is the new size minus the previous size, in GB: SizeInGB 20 and a
                // previous size of 15 add 5 * 1024 = 5120 MB.
                var noOfTotalDisks = sizeOfDiskInGbOnAdd - noOfDisksOnShrink;
                currentDiskSizeMB = lastDiskSizeMB + (Convert.ToInt64(noOfTotalDisks) * 1024);
            }
            else if (commandName == VConnectConstants.VMDiskOperation.DeleteDisk)
            {
                // A previous disk size of 8 removes 8 * 1024 = 8192 MB from the last size.
                currentDiskSizeMB = lastDiskSizeMB - (noOfDisksOnShrink * 1024);
            }

            // Compute name, CPU cores and memory come from the config's current compute instance,
            // but ComputeCores is carried over from the previous row. A command name matching none
            // of the three cases leaves DiskSizeMB at 0.
            var rawUsageData = new RawUsageData
            {
                VMConfigId = vmConfig.Id,
                ComputeInstanceName = vmConfig.ComputeInstance.Name,
                ComputeCores = lastRawUsage.ComputeCores,
                AllocatedCPUCores = vmConfig.ComputeInstance.CPUCores,
                AllocatedMemoryMB = vmConfig.ComputeInstance.MemoryMB,
                DiskSizeMB = currentDiskSizeMB,
                UsageStartTime = DateTime.UtcNow,
                UsageEndTime = null
            };

            VirtualMachinesService.UpdateLastRawUsageAndAddNew(context, rawUsageData);
        }

        private static long GetSizeOfParameterValue(string commandName, List<ParamVal> paramValues)
        {
            if (commandName == VConnectConstants.VMDiskOperation.DeleteDisk)
                return 0;

            // Parameter names match case-insensitively; Convert.ToInt16 throws on text that is not
            // a number or lies outside -32768 to 32767.
            var paramValue = paramValues.Find(x => string.Compare(x.Name, "SizeInGB", true) == 0);
            var sizeOfDiskInGb = paramValue == null ? 0 : Convert.ToInt16(paramValue.Value);

            return sizeOfDiskInGb;
        }

        /// <summary>
        /// Returns what SubscriptionQuotaUpdater.GetDiskPrevSize gives for the DiskPath parameter,
        /// which the caller multiplies by 1024 as GB; AddDisk or a missing DiskPath gives 0.
        /// </summary>
        private static long GetNoOfDisksOnShrink(int vmConfigId, string commandName, List<ParamVal> paramValues, IVConnectRepository repository)
        {
            long noOfDisksOnAdd = 0;

            if (commandName != VConnectConstants.VMDiskOperation.AddDisk)
            {
                var paramValue = paramValues.Find(x => string.Compare(x.Name, "DiskPath", true) == 0);
                if (paramValue != null)
                    noOfDisksOnAdd = SubscriptionQuotaUpdater.GetDiskPrevSize(vmConfigId, repository, paramValue.Value);
            }

            return noOfDisksOnAdd;
        }
    }
}
