/*
 * Profile input that adds an id, a user id and created-by and updated-by fields to the update
 * fields it inherits.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.WAP.Billing.Common.Contracts;

    public class TenantBasicProfileIn : TenantBasicProfileUpdateIn, ITenantBasicProfileIn
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public string CreatedBy { get; set; }
        public string LastUpdatedBy { get; set; }
    }
}
