namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Approval state of a tenant signup request.
    /// </summary>
    public enum TenantSignupStateEnum
    {
        None,
        Unknown = None,
        Pending=10,
        SignupInvoice = Pending,
        SignupPayment = 5,
        Approved=20,
        Active = Approved,
        Rejected=30,

        // Names the billing persistence and jobs use.
        QuickVerificationApproved = 40,
        QuickVerificationFailed = 50,

        // Names the tenant payments controller uses.
        SignUpCompleted_PaymentProfileAvailable = Approved,
        SignUpCompleted_PaymentProfileAvailable_PaymentFailing = 60,
        SignupRequestedResourcesAvailable_AwaitingApproval = Pending
    }
}
