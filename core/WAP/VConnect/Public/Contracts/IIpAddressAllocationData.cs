namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;

    /// <summary>
    /// IIpAddressAllocation.
    /// </summary>
    public interface IIpAddressAllocationData
    {
        /// <summary>
        /// IpAddress Id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Gets or sets IpAddress.
        /// </summary>
        string IpAddress { get; set; }

        /// <summary>
        /// IP address pool id.
        /// </summary>
        int IpAddressPoolId { get; set; }

        /// <summary>
        /// IP address range id, which this allocation belong.
        /// </summary>
        int IpAddressRangeId { get; set; }

        /// <summary>
        /// IP address range, which this IP address belongs to.
        /// </summary>
        IIpAddressRangeData IpAddressRange { get; }

        /// <summary>
        /// Flag indicating whether the IpAddress is allocated.
        /// </summary>
        bool IsAllocated { get; set; }

        /// <summary>
        /// Flag indicating whether the IpAddress is reserved.
        /// </summary>
        bool IsReserved { get; set; }

        /// <summary>
        /// The linked VM config data id.
        /// </summary>
        int LinkedVMConfigDataId { get; set; }

        /// <summary>
        /// Row version.
        /// </summary>
        byte[] RowVersion { get; set; }

        /// <summary>
        /// Updated on time.
        /// </summary>
        DateTime UpdatedOn { get; set; }
    }
}
