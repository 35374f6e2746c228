namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;

    /// <summary>
    /// Compute Instance.
    /// </summary>
    public interface IComputeInstanceData
    {
        /// <summary>
        /// Compute Instance Category such as Fixed or Flexible
        /// This controls the visual representations in the UX
        /// </summary>
        string Category { get; set; }

        /// <summary>
        /// Number of CPU cores of this compute instance.
        /// </summary>
        int CPUCores { get; set; }

        /// <summary>
        /// Created time.
        /// </summary>
        DateTime CreatedDate { get; set; }

        /// <summary>
        /// Description.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Compute Instance id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Is enabled flag which controls whether this compute
        /// can be used or not.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Memory of this compute instance in MB.
        /// </summary>
        long MemoryMB { get; set; }

        /// <summary>
        /// Compute Instance Name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The name of the ComputeInstanceGroup to which this belongs
        /// </summary>
        string ComputeInstanceGroup { get; set; }

        /// <summary>
        /// Indicate whether this compute instance was created by user through the vconnector UI and was not a pre-existing instance
        /// </summary>
        bool IsUserDefined { get; set;  }

        /// <summary>
        /// To String.
        /// </summary>
        /// <returns>Returns compute instance</returns>
        string ToString();

        /// <summary>
        /// Updated time.
        /// </summary>
        DateTime UpdatedDate { get; set; }
    }
}
