/*
 * Holds one VM's dashboard figures: name, running state, cores, memory in MB, storage in GB and
 * subscription.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.VM
{
    public class VMDashboardData
    {
        public string VMName { get; set; }
        public bool IsRunning { get; set; }
        public int Cores { get; set; }
        public long MemoryMBAllocated { get; set; }
        public long StorageGBAllocated { get; set; }

        public string SubscriptionId { get; set; }
    }
}
