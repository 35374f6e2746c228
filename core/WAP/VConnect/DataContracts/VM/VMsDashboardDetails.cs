/*
 * Aggregates dashboard figures over a list of VMs; each count and total is recomputed from
 * VirtualMachines on every read, so it always reflects the list's current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.DataContracts.VM
{
    public class VMsDashboardDetails
    {
        public List<VMDashboardData> VirtualMachines { get; set; }

        public int VMsCount { get { return VirtualMachines.Count(); } }
        public int RunningVMsCount { get { return VirtualMachines.Where(vm => vm.IsRunning).Count(); } }
        /// <summary>
        /// With VMs of 2 and 4 cores, TotalCoresCount gives 6; an empty list gives 0 for every
        /// figure.
        /// </summary>
        public int TotalCoresCount { get { return VirtualMachines.Sum(vm => vm.Cores); } }
        public long TotalMemoryMBAllocated { get { return VirtualMachines.Sum(vm => vm.MemoryMBAllocated); } }
        public long TotalStorageGBAllocated { get { return VirtualMachines.Sum(vm => vm.StorageGBAllocated); } }

        public VMsDashboardDetails()
        {
            VirtualMachines = new List<VMDashboardData>();
        }
    }
}
