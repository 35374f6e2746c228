/*
 * Data shape for a VAC tenant with its own Id and a separate VacTenantId. It holds contact
 * details, a concurrent-task limit, optional bandwidth throttling, counts of backed-up, replicated
 * and managed machines, an expiration flag and the update time.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts.VAC
{
    public interface IVacTenantData
    {
        int Id { get; set; }
        int VacTenantId { get; set; }

        string Name { get; set; }
        string TaxId { get; set; }

        string Telephone { get; set; }

        string Country { get; set; }
        string Notes { get; set; }

        double MaxConcurrentTasks { get; set; }

        /// <summary>
        /// AllowedBandwidth and AllowedBandwidthUnits go with this flag.
        /// </summary>
        bool BandwidthThrottlingEnabled { get; set; }

        double AllowedBandwidth { get; set; }

        string AllowedBandwidthUnits { get; set; }

        double VMsBackedUp { get; set; }

        double VMsReplicated { get; set; }

        double VMsBackedUpToCloud { get; set; }

        double ManagedPhysicalWorkstations { get; set; }
        double ManagedCloudWorkstations { get; set; }
        double ManagedPhysicalServers { get; set; }
        double ManagedCloudServers { get; set; }

        bool ExpirationEnabled { get; set; }

        DateTime UpdatedTime { get; set; }
    }
}
