/*
 * Carries a compute instance size back to callers. It can be built empty for a serializer, or
 * filled from an IComputeInstanceData record through DataMapper. CreateVMOptions and
 * UpdateVMOptions hold lists of these for the tenant to pick from.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    public class ComputeInstanceOut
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

        public ComputeInstanceOut() { }

        public ComputeInstanceOut(IComputeInstanceData data)
        {
            // DataMapper writes straight into this instance rather than returning a new one, so
            // the constructed object is the mapped copy.
            DataMapper.Map<IComputeInstanceData, ComputeInstanceOut>(data, this);
        }
    }
}
