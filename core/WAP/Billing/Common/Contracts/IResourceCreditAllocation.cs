/*
 * Describes credit allocated to one subscription from a resource credit definition, with remaining
 * and applied amounts over a start and end date.
 */
using System;

using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Utils;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IResourceCreditAllocation
    {
        Int64 Id { get; set; }

        String SubscriptionId { get; set; }

        /// <summary>
        /// Same type as IResourceCreditDefinition.Id. The definition object itself is reached
        /// through GetResourceCreditDefinition.
        /// </summary>
        Int64 ResourceCreditDefinitionId { get; set; }

        Decimal RemainingCredit { get; set; }

        Decimal AppliedCredit { get; set; }

        ResourceCreditType CreditType { get; set; }

        String CreditTypeString { get; set; }

        /// <summary>
        /// Both dates are non-nullable here, unlike IResourceCreditDefinition's, so every
        /// allocation carries both.
        /// </summary>
        DateTime StartDate { get; set; }

        DateTime EndDate { get; set; }

        String UpdatedBy { get; set; }
        
        DateTime UpdatedTime { get; set; }

        IResourceCreditDefinition GetResourceCreditDefinition();
    }
}
