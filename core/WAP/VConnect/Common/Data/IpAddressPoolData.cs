/*
 * Entity for a named IP address pool in the IPAddressPools table. It holds the network settings
 * shared by its ranges (subnet mask, gateways, DNS, WINS) and the ranges themselves. The contract
 * interface sees those ranges through an explicit member.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataMapper = SelbeLix.Operations.Common.DataMapper;

namespace SelbeLix.WAP.VConnect.Common.Data
{
    [Table("IPAddressPools")]
    public class IpAddressPoolData : Public.Contracts.IIpAddressPoolData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string AlternateGateway { get; set; }
        public string Dns { get; set; }

        /// <summary>
        /// Entity Framework validation checks this on save, so a WINS value over 35 characters
        /// makes SaveChanges fail.
        /// </summary>
        [StringLength(35, ErrorMessage = "Max length 35 characters")]
        public string Wins { get; set; }

        public string ReservedIpAddresses { get; set; }
        public byte[] RowVersion { get; set; }

        public virtual ICollection<IpAddressRangeData> IpAddressRanges { get; set; }

        System.Collections.Generic.IEnumerable<Public.Contracts.IIpAddressRangeData> VConnect.Public.Contracts.IIpAddressPoolData.IpAddressRanges => IpAddressRanges;

        public IpAddressPoolData()
        {
            // Starts with an empty range list so a new pool can take ranges before it is saved;
            // the mapping constructor runs this first.
            IpAddressRanges = new List<IpAddressRangeData>();
        }

        public IpAddressPoolData(Public.Contracts.IIpAddressPoolData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
