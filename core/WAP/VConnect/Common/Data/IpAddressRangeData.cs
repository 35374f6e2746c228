/*
 * Entity for a run of IP addresses in one pool, stored as start and end strings, together with the
 * allocations made from it. The helper methods parse those strings into IPAddress values and
 * format the range for display. The contract interface reaches the pool and the allocations
 * through explicit members.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;
using VConnectPublicContractsBase = SelbeLix.WAP.VConnect.Public.Contracts;
using DataMapper = SelbeLix.Operations.Common.DataMapper;

namespace SelbeLix.WAP.VConnect.Common.Data
{
    [Table("IpAddressRanges")]
    public class IpAddressRangeData : VConnectPublicContractsBase.IIpAddressRangeData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string StartingIp { get; set; }
        public string EndingIp { get; set; }
        public int IpAddressPoolId { get; set; }
        [ForeignKey("IpAddressPoolId")]
        public virtual IpAddressPoolData IpAddressPool { get; set; }
        public byte[] RowVersion { get; set; }

        public virtual ICollection<IpAddressAllocationData> IpAddressAllocations { get; set; }

        System.Collections.Generic.IEnumerable<VConnectPublicContractsBase.IIpAddressAllocationData> SelbeLix.WAP.VConnect.Public.Contracts.IIpAddressRangeData.IpAddressAllocations => IpAddressAllocations;

        VConnectPublicContractsBase.IIpAddressPoolData VConnectPublicContractsBase.IIpAddressRangeData.IpAddressPool => IpAddressPool;

        /// <summary>
        /// IPAddress.Parse throws FormatException on a malformed or empty string and
        /// ArgumentNullException on null; the same holds for the ending address.
        /// </summary>
        public IPAddress GetStartingIp()
        {
            return IPAddress.Parse(StartingIp);
        }

        public IPAddress GetEndingIp()
        {
            return IPAddress.Parse(EndingIp);
        }

        public string GetRangeString()
        {
            if (GetStartingIp().Equals(GetEndingIp()))
                return StartingIp;
            return StartingIp + "-" + EndingIp;
        }

        public IpAddressRangeData()
        {
            IpAddressAllocations = new List<IpAddressAllocationData>();
        }

        public IpAddressRangeData(VConnectPublicContractsBase.IIpAddressRangeData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
