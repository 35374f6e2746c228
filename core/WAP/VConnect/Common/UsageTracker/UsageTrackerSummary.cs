/*
 * Top-level usage report that bundles host, license and environment summaries with a creation time
 * and two read-only identifying strings. The constructor creates all three sub-summaries, so
 * callers can fill their properties directly without null checks.
 */
using System.Management.Automation;

namespace SelbeLix.WAP.VConnect.Common.UsageTracker
{
    using System;

    using Microsoft.IdentityModel.Logging;

    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.Persistence.Sql;
    using System.Data.Entity;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SimpleClient;
    using SelbeLix.WAP.VConnect.Platforms.OpenStack;
    using System.Security.Principal;
    using SelbeLix.WAP.VConnect.Platforms.CommVault;
    using SelbeLix.VMware.VimClient;
    using SelbeLix.WAP.VConnect.Platforms.Azure;
    using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
    using SelbeLix.WAP.VConnect.Platforms.Aws;
    using SelbeLix.WAP.VConnect.Common;

    public class UsageTrackerSummary
    {
        public UsageTrackerSummary()
        {
            this.HostSummary = new UsageTrackerHostSummary();
            this.LicenseSummary = new UsageTrackerLicenseSummary();            
            this.EnvSummary = new UsageTrackerEnvSummary();
            // Set in UTC when the object is created, not when it is sent; a caller can overwrite
            // it through the setter.
            this.Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Read-only, with no setter, so its value comes from e.ry on every read and cannot be
        /// assigned by a caller.
        /// </summary>
        public string UsageTrackerVersion { get { return e.ry(-944050361); } }

        /// <summary>
        /// Like UsageTrackerVersion, this has no setter and is computed from e.ry on each read.
        /// </summary>
        public string UsageTrackerEnvironmentName { get { return e.ry(-944050343); } }

        public UsageTrackerHostSummary HostSummary { get; set; }

        public UsageTrackerLicenseSummary LicenseSummary { get; set; }

        public UsageTrackerEnvSummary EnvSummary { get; set; }        

        public DateTime Timestamp { get; set; }        
    }
}
