using SelbeLix.WAP.VConnect.Common.Data;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public partial class IpAddressPoolsService
    {
        /// <summary>
        /// After ranges are changed, an allocation keeps the pool of the range it belongs to.
        /// </summary>
        private static IpAddressAllocationData SortAllocations(IpAddressAllocationData allocation)
        {
            if (allocation.IpAddressRange != null)
            {
                allocation.IpAddressPoolId = allocation.IpAddressRange.IpAddressPoolId;
            }
            return allocation;
        }
    }
}
