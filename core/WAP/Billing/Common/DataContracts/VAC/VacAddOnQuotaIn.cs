/*
 * A request for an add-on quota. The tenant name is the admin id with each @ replaced by _, e.g.
 * a@b gives a_b.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts.VAC
{
    public class VacAddOnQuotaIn
    {
        public string VacTenantName { get; set; }
        public string AddOnQuota { get; set; }


        public VacAddOnQuotaIn(string adminId, string addOnQuota)
        {
            VacTenantName = adminId.Replace('@', '_');
            AddOnQuota = addOnQuota;
        }

    }
}
