/*
 * Entity Framework entity for one IP address row in the IPAddressAllocations table. It tracks
 * whether the address is allocated or reserved, plus its range, pool and row version. It
 * implements the public contract, exposing its range through the contract type, and can be built
 * by mapping from any contract instance.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataMapper = SelbeLix.Operations.Common.DataMapper;

namespace SelbeLix.WAP.VConnect.Common.Data
{
    [Table("IPAddressAllocations")]
    public class IpAddressAllocationData : Public.Contracts.IIpAddressAllocationData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// The unique index allows one row per address string across all ranges and pools; 20
        /// characters fits a dotted IPv4 form.
        /// </summary>
        [Index("IX_IpAddress", IsUnique = true)]
        [MaxLength(20)]
        public string IpAddress { get; set; }
        public bool IsAllocated { get; set; }

        public int LinkedVMConfigDataId { get; set; }

        public DateTime UpdatedOn { get; set; }

        public bool IsReserved { get; set; }
        public int IpAddressRangeId { get; set; }
        [ForeignKey("IpAddressRangeId")]
        public virtual IpAddressRangeData IpAddressRange { get; set; }

        public int IpAddressPoolId { get; set; }
        public byte[] RowVersion { get; set; }

        Public.Contracts.IIpAddressRangeData Public.Contracts.IIpAddressAllocationData.IpAddressRange => IpAddressRange;

        public IpAddressAllocationData()
        {
        }

        public IpAddressAllocationData(Public.Contracts.IIpAddressAllocationData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
