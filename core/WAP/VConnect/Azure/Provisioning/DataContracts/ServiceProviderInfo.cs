/*
 * Data contract naming a service provider instance by id, service, instance name, region and plan,
 * with quota settings as a JSON string.
 */
using System;

namespace SelbeLix.WAP.VConnect.Azure.Provisioning.DataContracts
{
    public class ServiceProviderInfo
    {
        public Guid ServiceProviderId { get; set; }
        public string ServiceName { get; set; }

        public string ServiceInstanceName { get; set; }
        public string ServiceRegion { get; set; }
        public Guid PlanId { get; set;}
        public string QuotaSettingsJson { get; set; }  

    }
}
