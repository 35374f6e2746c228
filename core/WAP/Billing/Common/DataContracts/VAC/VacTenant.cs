/*
 * Tenant settings held entirely as strings, including the password, quota, bandwidth and even the
 * WAN flag.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.VAC
{
    public class VacTenant
    {
        public string VacTenantName { get; set; }
        public string VacTenantPassword { get; set; }
        public string VacUserQuotaInGB { get; set; }
        public string VacBandwidth { get; set; }
        public string VacWanName { get; set; }
        public string IsWanEnabled { get; set; }
    }
}
