/*
 * Two commands that remove machines from a named backup job, one taking Hyper-V machines and one
 * taking runtime-data machines. Each keeps its machine list internal and exposes only VMList, a
 * list of names built on each read; the Hyper-V variant borrows its helper from
 * AddBackupJobObjectHyperV.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class RemoveBackupJobObjectHyperV : AddRemoveBackupJobObjectCommon
    {
        // Vm objects, part of backup job.
        internal List<HyperVVirtualMachine> VirtualMachines { get; set; }

        public List<string> VMList { get { return AddBackupJobObjectHyperV.GetVMList(this.VirtualMachines); } }

        public RemoveBackupJobObjectHyperV(string jobName, List<HyperVVirtualMachine> virtualMachines)
            : base(jobName)
        {
            this.VirtualMachines = virtualMachines;
        }
    }

    public class RemoveBackupJobObjectVMWare : AddRemoveBackupJobObjectCommon
    {
        // Vm objects, part of backup job.
        internal List<IVMRuntimeData> VirtualMachines { get; set; }
        
        public List<string> VMList { get { return GetVMList(this.VirtualMachines); } }

        /// <summary>
        /// Returns an empty list, never null, when no machines are given; otherwise one VMName per
        /// machine, in order.
        /// </summary>
        public static List<string> GetVMList(List<IVMRuntimeData> virtualMachines)
        {
            List<string> vmList = new List<string>();
            if (virtualMachines != null)
            {
                vmList.AddRange(virtualMachines.Select(vm => vm.VMConfig.VMName));
            }
            return vmList;
        }

        public RemoveBackupJobObjectVMWare(string jobName, List<IVMRuntimeData> virtualMachines)
            : base(jobName)
        {
            this.VirtualMachines = virtualMachines;
        }
    }
}
