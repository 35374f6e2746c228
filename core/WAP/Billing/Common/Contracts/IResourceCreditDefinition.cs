/*
 * Defines a resource credit: the provider, service type and metered resource it targets, the
 * subscription, the amount, the frequency, the filter properties, and optional start and end
 * dates.
 */
using System;
using System.Collections.Generic;

using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IResourceCreditDefinition
    {
        Int64 Id { get; set; }

        String ProviderName { get; set; }

        String ServiceType { get; set; }

        String MeteredResourcePricingName { get; set; }

        String SubscriptionId { get; set; }

        /// <summary>
        /// The filter is exposed twice, as JSON text and as a string dictionary. Both are settable,
        /// so code that changes one keeps the other in step itself.
        /// </summary>
        String FilterPropertiesJson { get; set; }
        
        IDictionary<String, String> FilterProperties { get; set; }
        
        ResourceCreditType CreditType { get; set; }

        String CreditTypeString { get; set; }

        ResourceCreditFrequency CreditFrequency { get; set; }

        String CreditFrequencyString { get; set; }

        Decimal Credit { get; set; }

        /// <summary>
        /// Both dates are nullable, so readers handle a definition with no start or no end.
        /// </summary>
        DateTime? StartDate { get; set; }

        DateTime? EndDate { get; set; }

        System.String CreatedBy { get; set; }

        System.DateTime CreatedTime { get; set; }

        String UpdatedBy { get; set; }
        
        DateTime UpdatedTime { get; set; }
    }
}
