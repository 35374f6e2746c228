/*
 * Implements IResourceCreditDefinition as a plain data holder. It describes a credit by provider,
 * service type, metered resource pricing name and subscription, plus filter properties. The credit
 * has a type, a frequency and an amount, an optional start and end date, and created and updated
 * audit fields. Filter properties appear both as JSON text and as a dictionary. The type and
 * frequency appear both as enums and as strings. No code here keeps each pair in step.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceCreditDefinitionInfo : IResourceCreditDefinition
    {
        public long Id { get; set; }
        public string ProviderName { get; set; }
        public string ServiceType { get; set; }
        public string MeteredResourcePricingName { get; set; }
        public string SubscriptionId { get; set; }
        public string FilterPropertiesJson { get; set; }
        public IDictionary<string, string> FilterProperties { get; set; }
        public ResourceCreditType CreditType { get; set; }
        public string CreditTypeString { get; set; }
        public ResourceCreditFrequency CreditFrequency { get; set; }
        public string CreditFrequencyString { get; set; }
        public decimal Credit { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedTime { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdatedTime { get; set; }
    }
}
