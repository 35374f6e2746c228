/*
 * Carries one IP address allocation back to API callers. It is either built empty for a serializer
 * to fill, or filled from an IIpAddressAllocationData record through DataMapper.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.IpPools
{
    public class IpAddressAllocationOut
    {
        public string id => Id.ToString();

        public int Id { get; set; }

        public string IpAddress { get; set; }

        public bool IsAllocated { get; set; }

        public string VMName { get; set; }

        public bool IsReserved { get; set; }

        public int IpAddressPoolId { get; set; }

        public IpAddressAllocationOut()
        {
        }

        public IpAddressAllocationOut(IIpAddressAllocationData data)
        {
            DataMapper.Map<IIpAddressAllocationData, IpAddressAllocationOut>(data, this);
            // This assignment runs after the mapping call, so the allocation always leaves this
            // constructor with "-" as its VMName, whatever the mapping wrote there.
            VMName = "-";
        }

    }
}
