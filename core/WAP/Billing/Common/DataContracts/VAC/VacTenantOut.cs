using System;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common.DataContracts.VAC
{
    // I.e. available quota in a VAC for a given VAC tenant
    public class VacTenantOut
    {
        //this is the number stored in our VAC tenant table
        public int Id { get; set; }

        // Parameters from Veeam
        public int VacTenantId { get; set; }
        public string Name { get; set; }
        public string TaxId { get; set; }
        public string Telephone { get; set; }
        public string Country { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Counts are held as doubles even though they are whole numbers.
        /// </summary>
        public double MaxConcurrentTasks { get; set; }
        public bool BandwidthThrottlingEnabled { get; set; }
        /// <summary>
        /// Only meaningful when BandwidthThrottlingEnabled is true; read it together with
        /// AllowedBandwidthUnits.
        /// </summary>
        public double AllowedBandwidth { get; set; }
        public string AllowedBandwidthUnits { get; set; }
        public double VMsBackedUp { get; set; }
        public double VMsReplicated { get; set; }
        public double VMsBackedUpToCloud { get; set; }
        public double ManagedPhysicalWorkstations { get; set; }
        public double ManagedCloudWorkstations { get; set; }
        public double ManagedPhysicalServers { get; set; }
        public double ManagedCloudServers { get; set; }
        public bool ExpirationEnabled { get; set; }
        /// <summary>
        /// UpdatedTime is not normalised to UTC here, unlike State.
        /// </summary>
        public DateTime UpdatedTime { get; set; }

    }
}
