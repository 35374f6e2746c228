/*
 * Holds aggregate host statistics for a usage report: host, CPU and core totals, total memory in
 * bytes, min and max ranges for cores, clock speed, CPU count and free data store space, and the
 * vCenter versions seen.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Common.UsageTracker
{
    public class UsageTrackerHostSummary
    {
        #region Constructors

        public UsageTrackerHostSummary()
        {
        }

        #endregion

        #region Properties

        public int TotalHosts { get; set; }

        public int TotalHostCpus { get; set; }

        public long TotalMemorySizeBytes { get; set; }

        public int TotalCpuCores { get; set; }

        public int MinCpuCores { get; set; }

        public int MaxCpuCores { get; set; }

        public int MinCpuMhz { get; set; }

        public int MaxCpuMhz { get; set; }

        public int MinHostCpus { get; set; }

        public int MaxHostCpus { get; set; }

        /// <summary>
        /// Nullable, unlike the other ranges, so an unset value stays null rather than reading as
        /// zero megabytes.
        /// </summary>
        public long? MinAvailableDataStoreSpaceMB { get; set; }
        public long? MaxAvailableDataStoreSpaceMB { get; set; }

        /// <summary>
        /// The constructor does not create this list, so it is null until a caller assigns one.
        /// </summary>
        public List<string> VCenterVersions { get; set; }

        #endregion

    }
}
