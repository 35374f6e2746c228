/*
 * Price entry for one metered resource: provider, service, region, effective dates, unit price,
 * multipliers, credits, promotion, tier discount, filters and a conditions expression. It can be
 * built empty or copied from another IMeteredResourcePricing through DataMapper.Map.
 * RecordTypeString exposes RecordType as text.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.WAP.Billing.Common.Contracts;
    using System;
    using System.Collections.Generic;

    public class MeteredResourcePriceJson : IMeteredResourcePricing
    {
        public string ProviderName { get; set; }
        public string ServiceType { get; set; }
        public string MeteredResourceName { get; set; }
        public string MeteredResourceDisplayName { get; set; }
        public DateTime EffectiveEndDate { get; set; }
        public DateTime EffectiveStartDate { get; set; }
        public decimal MonthlyUnitPrice { get; set; }
        public string Region { get; set; }
        public string UnitDisplayName { get; set; }
        public double UnitMultiplier { get; set; }
        public string UnitMultiplierFormula { get; set; }
        public string CustomFormula { get; set; }
        public double MonthlyUnitCredits { get; set; }
        public double PromoUnitCredits { get; set; }
        public double PromoPeriod { get; set; }
        public bool IsCollectionEnabled { get; set; }
        public RawUsageRecordTypeEnum RecordType { get; set; }

        /// <summary>
        /// Reading gives the enum name. Writing ignores null, empty or unparseable text and leaves
        /// RecordType as it was, so a bad value never raises an error; Enum.TryParse here is
        /// case-sensitive.
        /// </summary>
        public string RecordTypeString
        {
            get
            {
                return this.RecordType.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                RawUsageRecordTypeEnum recordType;
                if (Enum.TryParse<RawUsageRecordTypeEnum>(value, out recordType))
                {
                    this.RecordType = recordType;
                }
            }
        }

        public IDictionary<string, string> FilterProperties { get; set; }
        public string ConditionsExpression { get; set; }
        public TierDiscount TierDiscount { get; set; }

        /// <summary>
        /// Starts with an empty filter dictionary and a new TierDiscount, so neither is null on an
        /// empty instance.
        /// </summary>
        public MeteredResourcePriceJson()
        {
            this.FilterProperties = new Dictionary<string, string>();
            this.TierDiscount = new TierDiscount();
        }

        /// <summary>
        /// Creates neither FilterProperties nor TierDiscount itself; after construction they hold
        /// whatever DataMapper.Map left.
        /// </summary>
        public MeteredResourcePriceJson(IMeteredResourcePricing input)
        {
            DataMapper.Map<IMeteredResourcePricing, MeteredResourcePriceJson>(input, this);
        }
    }
}
