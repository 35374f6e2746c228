/*
 * Builds top-N usage reports from the monthly running summaries and prices usage records against
 * the enabled meter pricing rows of a subscription's pricing profile. Each report method filters
 * BillingMonthlyRunningSummaries on an exact StartTime match with the cycle's date, sorts by Units
 * descending and keeps reportCount rows. Cost estimation reads the pricing profile once, from the
 * first record's subscription. For each record it loads the enabled meters for that record's
 * provider and service, and picks one pricing row per resource through its condition expression.
 * It then turns the units into a cost with a unit multiplier or a custom formula.
 * GetEnabledMetersForResourceProvider is the shared query behind both IsMrpEnabled and
 * CalculateCostEstimate, and it substitutes default provider and service values when those
 * arguments are empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using SelbeLix.Billing.Contracts;
using SelbeLix.Csp.Common;
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Exceptions;
using SelbeLix.WAP.Billing.Common.Pricing;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;
using CspOfferOut = SelbeLix.Csp.Common.Models.CspOfferOut;
using SelbeLix.WAP.Billing.Common.Extensions;
using SelbeLix.Billing.AppSettings.Utilities;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        #region Private

        private static readonly string passphrase = AppSettingsHelper.GetPassphrase();
        public static readonly string LogSourceName = "BillingDbContext";
        public static int DatabaseVersion = 20160425;
        private static readonly DbContextInitDetailsCollection initDetailsCollection = new DbContextInitDetailsCollection();

        #endregion


        #region METHODS

        /// <summary>
        /// Ranks summaries by a single meter name compared for exact equality, so rows for any
        /// other meter never appear in this report.
        /// </summary>
        public IEnumerable<IBillingMonthlyResourceSummary> GetTopDiskUsedVM(BillingCyclePeriodInput billingCycle, int reportCount)
        {
            var cycleStart = billingCycle.GetDateTime();
            return BillingMonthlyRunningSummaries.Where(s => s.StartTime == cycleStart && s.MeteredResourceName == "CrossDiskSizeAllocated-Average")
                .OrderByDescending(s => s.Units).Take(reportCount).ToList();
        }

        /// <summary>
        /// The literal "ALL" works as a wildcard for serviceType and resourceName, while
        /// providerName is always matched exactly. For example, serviceType "ALL" with a named
        /// resource takes the second branch and filters on provider and meter only.
        /// </summary>
        public IEnumerable<IBillingMonthlyResourceSummary> GetTopUsageByResourceType(BillingCyclePeriodInput billingCycle,
            string providerName, string resourceName, string serviceType, int reportCount)
        {
            var cycleStart = billingCycle.GetDateTime();
            if (serviceType == "ALL" && resourceName == "ALL")
            {
                return BillingMonthlyRunningSummaries.Where(s => s.StartTime == cycleStart
                && s.ProviderName == providerName)
                .OrderByDescending(s => s.Units).Take(reportCount).ToList();
            }

            if (serviceType == "ALL" && resourceName != "ALL")
            {
                return BillingMonthlyRunningSummaries.Where(s => s.StartTime == cycleStart
                && s.ProviderName == providerName
                && s.MeteredResourceName == resourceName)
                .OrderByDescending(s => s.Units).Take(reportCount).ToList();
            }

            if (serviceType != "ALL" && resourceName == "ALL")
            {
                return BillingMonthlyRunningSummaries.Where(s => s.StartTime == cycleStart
                 && s.ProviderName == providerName
                 && s.ServiceType == serviceType)
                 .OrderByDescending(s => s.Units).Take(reportCount).ToList();
            }

            // Reached only when neither serviceType nor resourceName is "ALL", so all four
            // conditions apply.
            return BillingMonthlyRunningSummaries.Where(s => s.StartTime == cycleStart
            && s.ProviderName == providerName
            && s.ServiceType == serviceType
            && s.MeteredResourceName == resourceName)
            .OrderByDescending(s => s.Units).Take(reportCount).ToList();
        }

        /// <summary>
        /// Received and sent meters are matched with Contains and ranked separately, so the result
        /// can hold up to 2 × reportCount rows. All received rows come first, followed by all sent
        /// rows, and the two lists are not re-sorted together.
        /// </summary>
        public IEnumerable<IBillingMonthlyResourceSummary> GetTopNicUsage(BillingCyclePeriodInput billingCycle, int reportCount)
        {
            var cycleStart = billingCycle.GetDateTime();
            var receivedNicUsage = BillingMonthlyRunningSummaries.Where(s => s.StartTime == cycleStart
                && s.MeteredResourceName.Contains("NICKBReceivedPerSecond-Average")).OrderByDescending(s => s.Units).Take(reportCount).ToList();
            var sentNicUsage = BillingMonthlyRunningSummaries.Where(s => s.StartTime == cycleStart
                && s.MeteredResourceName.Contains("NICKBSentPerSecond-Average")).OrderByDescending(s => s.Units).Take(reportCount).ToList();

            var result = new List<BillingMonthlyRunningSummaryData>();
            result.AddRange(receivedNicUsage);
            result.AddRange(sentNicUsage);
            return result;
        }

        /// <summary>
        /// Returns true when the subscription is not found, and false when no enabled meters exist
        /// for the provider and service. Otherwise it returns true only if every name in
        /// meterNameList matches an enabled meter, so an empty meterNameList yields true.
        /// </summary>
        public bool IsMrpEnabled(string subscriptionId, List<string> meterNameList, string providerName = null, string serviceType = null)
        {
            var subscription = GetSubscriptionById(subscriptionId);
            if (subscription == null)
                return true;

            var pricingProfile = subscription.GetPricingProfile();
            // Passing null providerName or serviceType is allowed because the query falls back to
            // its default values.
            var meterList = GetEnabledMetersForResourceProvider(pricingProfile.Id, providerName, serviceType);

            if (meterList.IsNullOrEmpty())
                return false;

            foreach (var meterName in meterNameList)
            {
                if (!meterList.Any(m => m.MeteredResourceName == meterName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Results are keyed by usage record Id, so duplicate Ids make Dictionary.Add throw. An
        /// empty input list fails on input[0]. Every record is priced with the profile of the first
        /// record's subscription, whatever its own SubscriptionId is.
        /// </summary>
        public Dictionary<long, List<CostEstimateOut>> CalculateCostEstimate(List<UsageRecordIn> input)
        {
            var result = new Dictionary<long, List<CostEstimateOut>>();
            var subscriptionId = input[0].SubscriptionId;
            // Throws when the first record's subscription is not found, which aborts the whole
            // batch before any record is priced.
            var pricingProfile = GetPricingData(subscriptionId);

            int pricingProfileId = pricingProfile.Id;
            string currencySymbol = pricingProfile.CurrencySymbol;
            string isoCurrencySymbol = pricingProfile.ISOCurrencySymbol;

            foreach (var usageRecordData in input)
            {
                var usage = new UsageRecord();
                var costEstimateOutList = new List<CostEstimateOut>();

                DataMapper.Map(usageRecordData, usage);
                // The meter list is an unexecuted query, so the emptiness check and each
                // per-resource filter below each run it against the database again.
                var meterList = GetEnabledMetersForResourceProvider(pricingProfileId, usageRecordData.ProviderName, usageRecordData.ServiceType);
                var usageResources = usageRecordData.Resources;

                if (!meterList.IsNullOrEmpty())
                {
                    foreach (var resource in usageResources)
                    {
                        var meterName = resource.Key;
                        double units = resource.Value.TryParseDouble(0);

                        // Any failure while pricing one resource gives a zero cost for that
                        // resource and the loop continues. For example, a meter name with no
                        // enabled pricing row produces an empty mProvider list, the selector
                        // returns null, and reading MonthlyUnitPrice throws.
                        try
                        {
                            var mProvider = meterList.Where(m => m.MeteredResourceName == meterName).ToList();
                            var mrpWithMatchingResourceCondition = GetMrpWithMatchingResourceCondition(mProvider, usage);

                            decimal monthlyUnitPrice = mrpWithMatchingResourceCondition.MonthlyUnitPrice;

                            // Without a custom formula, the reported units are scaled by the
                            // multiplier: 2 units with a multiplier of 1024 give 2048, and at a
                            // price of 0.01 the cost is 20.48.
                            if (mrpWithMatchingResourceCondition.CustomFormula.IsNullOrEmpty())
                            {
                                double unitMultiplierValue = UnitMultiplierCalculator.ComputeUnitMultiplier(new UnitMultiplierCalculator().ParseUnitMultiplier(mrpWithMatchingResourceCondition.UnitMultiplierFormula,
                                                                                                                                                mrpWithMatchingResourceCondition, usage), mrpWithMatchingResourceCondition, usage);
                                units = units * unitMultiplierValue;
                            }
                            else
                            {
                                // A custom formula replaces units entirely. The formula receives
                                // the mapped usage record, not the parsed resource value.
                                units = PricingCustomFormulaCalculator.ComputeCustomFormula(new PricingCustomFormulaCalculator().ParseExpression(mrpWithMatchingResourceCondition.CustomFormula,
                                                                                     mrpWithMatchingResourceCondition), mrpWithMatchingResourceCondition, usage);
                            }

                            // Converting the double to decimal throws OverflowException for NaN,
                            // infinity or very large values, and the catch then records a zero
                            // cost.
                            decimal cost = (decimal)units * monthlyUnitPrice;
                            costEstimateOutList.Add(new CostEstimateOut()
                            {
                                MeteredResourceName = meterName,
                                Cost = cost,
                                CurrencySymbol = currencySymbol,
                                CurrencyText = isoCurrencySymbol
                            });
                        }
                        catch (Exception)
                        {
                            costEstimateOutList.Add(new CostEstimateOut()
                            {
                                MeteredResourceName = meterName,
                                Cost = decimal.Zero,
                                CurrencySymbol = currencySymbol,
                                CurrencyText = isoCurrencySymbol
                            });
                        }
                    }
                    // Added only when enabled meters exist, so records whose provider and service
                    // have no enabled meters get no entry in the result.
                    result.Add(usageRecordData.Id, costEstimateOutList);
                }
            }

            return result;

        }

        /// <summary>
        /// Walks the pricing rows in list order and returns the first row whose condition is blank
        /// or evaluates true. A blank-condition row therefore wins over any later row whose
        /// condition would match. When no row qualifies it falls back to the first row, and an
        /// empty list yields null.
        /// </summary>
        private MeteredResourcePricingData GetMrpWithMatchingResourceCondition(List<MeteredResourcePricingData> meterList, UsageRecord usageRecord)
        {
            var mrpProvider = meterList.FirstOrDefault();
            foreach (var mrp in meterList)
            {
                var expression = mrp.ConditionsExpression;
                if (string.IsNullOrWhiteSpace(expression))
                {
                    return mrp;
                }

                var conditionParser = new PricingCustomFormulaCalculator().ParseExpression(expression, mrp);
                var result = PricingCustomFormulaCalculator.EvaluateCondition(conditionParser, mrp, usageRecord);
                if (result)
                {
                    return mrp;
                }
            }
            return mrpProvider;
        }

        /// <summary>
        /// Unlike IsMrpEnabled, which returns true for an unknown subscription, this throws a plain
        /// Exception.
        /// </summary>
        private IPricingProfileData GetPricingData(string subsriptionId)
        {
            var subscription = GetSubscriptionById(subsriptionId);
            if (subscription == null)
                throw new Exception("This subsription(" + subsriptionId + ") does not have Usage and Billing Service enabled.");
            return subscription.GetPricingProfile();
        }
        #endregion

        #region QUERIES
        /// <summary>
        /// Only rows with IsCollectionEnabled set are returned. The result is an unexecuted
        /// IQueryable, so each enumeration by a caller issues a new query.
        /// </summary>
        private IEnumerable<MeteredResourcePricingData> GetEnabledMetersForResourceProvider(int ppId, string provider, string service)
        {
            // Empty or null service and provider are replaced with fixed defaults, so callers that
            // omit them get that provider's meters rather than every meter.
            var serviceType = service.IsNullOrEmpty() ? "VirtualMachine" : service;
            var providerName = provider.IsNullOrEmpty() ? "selbelix-vconnect" : provider;
            var query = from i in MeteredResourcePricing
                        where i.PricingProfileId == ppId
                        && i.ServiceType == serviceType
                        && i.ProviderName == providerName
                        && i.IsCollectionEnabled == true
                        select i;

            return query;

        }
        #endregion

        /// <summary>
        /// The ordering is applied before Take so the limit keeps the top rows of that ordering.
        /// When take is null, the query is returned with only the optional ordering applied.
        /// </summary>
        private static IQueryable<T> TakeOrdered<T>(IQueryable<T> query, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null, int? take = null)
        {
            if (orderBy != null)
            {
                query = orderBy(query);
            }

            return take.HasValue ? query.Take(take.Value) : query;
        }
    }
}
