/*
 * Input shape for a compute instance size. It holds the same fields as ComputeInstanceOut, with
 * cores as an int and memory in megabytes as a long.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class ComputeInstanceInput
    {
        public int Id { get; set; }

        public string ComputeInstanceGroup { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public int CPUCores { get; set; }

        public long MemoryMB { get; set; }

        public bool IsEnabled { get; set; }

        public System.DateTime CreatedDate { get; set; }

        public System.DateTime UpdatedDate { get; set; }

        public bool IsUserDefined { get; set; }
    }
}
