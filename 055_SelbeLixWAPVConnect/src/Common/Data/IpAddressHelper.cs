using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace SelbeLix.WAP.VConnect.Common.Data
{
    /// <summary>
    /// Picks free addresses from an IP address range.
    /// </summary>
    public static class IpAddressHelper
    {
        /// <summary>
        /// Returns a stored allocation of the range that is neither allocated nor reserved, else a
        /// new (unsaved) allocation for the lowest address of the range that has no row yet, else
        /// null when the range is full.
        /// </summary>
        public static Public.Contracts.IIpAddressAllocationData GetNextAvailableIpAllocation(IpAddressRangeData ipRange, List<IpAddressAllocationData> addressAllocationSet)
        {
            var free = addressAllocationSet.Where(a => !a.IsAllocated && !a.IsReserved).OrderBy(a => ToNumber(IPAddress.Parse(a.IpAddress))).FirstOrDefault();
            if (free != null)
            {
                return free;
            }

            var used = new HashSet<uint>(addressAllocationSet.Select(a => ToNumber(IPAddress.Parse(a.IpAddress))));
            var end = ToNumber(ipRange.GetEndingIp());
            for (var ip = ToNumber(ipRange.GetStartingIp()); ip <= end && ip >= ToNumber(ipRange.GetStartingIp()); ip++)
            {
                if (!used.Contains(ip))
                {
                    var bytes = BitConverter.GetBytes(ip);
                    Array.Reverse(bytes);
                    return new IpAddressAllocationData
                    {
                        IpAddress = new IPAddress(bytes).ToString(),
                        IpAddressPoolId = ipRange.IpAddressPoolId,
                        IpAddressRangeId = ipRange.Id
                    };
                }
            }

            return null;
        }

        private static uint ToNumber(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }
    }
}
