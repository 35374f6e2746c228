namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;

    /// <summary>
    /// Compute Instance Group.
    /// </summary>
    public interface IComputeInstanceGroupData
    {
        /// <summary>
        /// this group's name such as Azure, AzureSpot, CustomFixed, or CustomFlexible
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Created time.
        /// </summary>
        DateTime CreatedDate { get; set; }

        /// <summary>
        /// Updated time.
        /// </summary>
        DateTime UpdatedDate { get; set; }
    }
}
