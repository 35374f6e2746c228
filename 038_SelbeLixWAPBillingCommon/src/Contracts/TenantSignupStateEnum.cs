namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Approval state of a tenant signup request.
    /// </summary>
    public enum TenantSignupStateEnum
    {
        None,
        Pending=10,
        Approved=20,
        Rejected=30,

        // Names the billing persistence and jobs use.
        QuickVerificationApproved = 40,
        QuickVerificationFailed = 50
    }
}
