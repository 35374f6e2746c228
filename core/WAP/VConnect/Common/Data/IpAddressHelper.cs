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

        /// <summary>
        /// Ranges of the pool from "a-b" or single "a" entries, comma separated. The first entry that
        /// is not a valid IPv4 range is given back in invalidString and stops the parse.
        /// </summary>
        public static List<IpAddressRangeData> GetIpRanges(string ranges, out string invalidString, int ipAddressPoolId, IpAddressPoolData ipAddressPool)
        {
            invalidString = null;
            var result = new List<IpAddressRangeData>();
            foreach (var entry in ranges.Split(','))
            {
                var ends = entry.Split('-');
                IPAddress start, end;
                if (ends.Length > 2 || !IPAddress.TryParse(ends[0].Trim(), out start) || !IPAddress.TryParse(ends[ends.Length - 1].Trim(), out end)
                    || start.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork || end.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork || ToNumber(start) > ToNumber(end))
                {
                    invalidString = entry;
                    break;
                }
                result.Add(new IpAddressRangeData { StartingIp = start.ToString(), EndingIp = end.ToString(), IpAddressPoolId = ipAddressPoolId, IpAddressPool = ipAddressPool });
            }
            return result;
        }

        public static List<IpAddressRangeData> GetRangesContainingIp(string ip, List<IpAddressRangeData> ranges)
        {
            var n = ToNumber(IPAddress.Parse(ip));
            return ranges.Where(r => ToNumber(r.GetStartingIp()) <= n && n <= ToNumber(r.GetEndingIp())).ToList();
        }

        /// <summary>
        /// Every address from start to end, the ends included or not.
        /// </summary>
        public static List<string> GetIpAddressesInRange(IPAddress start, IPAddress end, bool inclusive)
        {
            var result = new List<string>();
            ulong first = ToNumber(start), last = ToNumber(end);
            if (!inclusive) { first++; last--; }
            for (var ip = first; ip <= last; ip++)
            {
                var bytes = BitConverter.GetBytes((uint)ip);
                Array.Reverse(bytes);
                result.Add(new IPAddress(bytes).ToString());
            }
            return result;
        }

        private static uint ToNumber(IPAddress address)
        {
            var bytes = address.GetAddressBytes();
            Array.Reverse(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }
    }
}
