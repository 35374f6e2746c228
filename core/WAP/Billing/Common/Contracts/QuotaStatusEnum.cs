/*
 * Quota lifecycle states; None is 0, so an unset value reads as None.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public enum QuotaStatusEnum
    {
        None,
        Active = 10,
        Decommissioned=20,
        Error=30
    }
}
