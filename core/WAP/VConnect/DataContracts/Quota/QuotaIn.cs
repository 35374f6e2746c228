/*
 * Defines quota payloads: QuotaIn is the shape sent in and QuotaOut the shape sent back. Each
 * names a quota, its connection ids, per-connection network and backup selections, a list of named
 * limit values and tenant operation permissions. The two differ only in their value item types and
 * in QuotaOut's constructor. That constructor starts QuotaOut with empty network and backup lists,
 * while every other list starts as null.
 */
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Quota
{
    public class QuotaIn
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<int> ConnectionIds { get; set; }
        public List<ConnectionNetworks> ConnectionNetworks { get; set; }

        public List<ConnectionBackups> ConnectionBackups { get; set; }

        public List<QuotaValueIn> QuotaValues { get; set; }
        /// <summary>
        /// Written with the full namespace; QuotaOut uses the same SubscriptionPermissionQuotaIn
        /// type.
        /// </summary>
        public List<SelbeLix.WAP.VConnect.ApiClient.DataContracts.SubscriptionPermissionQuotaIn> TenantOperations { get; set; }
    }

    public class QuotaOut
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<int> ConnectionIds { get; set; }
        public List<ConnectionNetworks> ConnectionNetworks { get; set; }

        public List<ConnectionBackups> ConnectionBackups { get; set; }

        public List<QuotaValueOut> QuotaValues { get; set; }
        public List<SelbeLix.WAP.VConnect.ApiClient.DataContracts.SubscriptionPermissionQuotaIn> TenantOperations { get; set; }

        /// <summary>
        /// Only the network and backup lists are created; ConnectionIds, QuotaValues and
        /// TenantOperations stay null until assigned.
        /// </summary>
        public QuotaOut()
        {
            this.ConnectionNetworks = new List<ConnectionNetworks>();
            this.ConnectionBackups = new List<ConnectionBackups>();
        }
    }

    public class QuotaValueIn
    {
        /// <summary>
        /// A limit's Id is a string, while the quota's own Id is an int.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public int Value { get; set; }
        /// <summary>
        /// Kept as a separate flag next to Value, so the int Value does not have to encode the
        /// unlimited case.
        /// </summary>
        public bool IsUnlimited { get; set; }

    }

    public class QuotaValueOut
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Value { get; set; }
        public bool IsUnlimited { get; set; }

    }
}
