/*
 * Records one application of credit: the subscription, definition and allocation ids, the credit
 * before and after, and who applied it and when.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IResourceCreditOperation
    {
        Int64 Id { get; set; }

        String SubscriptionId { get; set; }

        Int64 ResourceCreditDefinitionId { get; set; }

        Int64 ResourceCreditAllocationId { get; set; }

        String CreditTypeString { get; set; }
        
        Decimal BeforeApplyCredit { get; set; }
        
        Decimal AfterApplyCredit { get; set; }

        DateTime UpdatedTime { get; set; }

        String UpdatedBy { get; set; }
    }
}
