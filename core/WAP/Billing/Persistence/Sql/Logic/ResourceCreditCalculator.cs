/*
 * Tracks per-subscription resource credits while hourly billing records are processed. Initialize
 * loads credit definitions and allocations for a date window into memory. The two Apply methods
 * then match each hourly record to a definition, find or create that month's allocation, and draw
 * down its remaining credit. Allocations created along the way are stored through the repository
 * and appended to the in-memory list, so later records in the same run see them. The ForMonth
 * queries sum applied credit from that same list, and exhausting an allocation records a
 * low-credit billing event.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Common.Contracts;
    using Common.DataContracts;
    using Data;
    using Repositories;

    public class ResourceCreditCalculator
    {
        /// <summary>
        /// Serves both as the UpdatedBy value on new allocations and as the source name for warning
        /// log entries.
        /// </summary>
        private const string UpdateSource = "BillingDailyAggregator";
        private readonly ResourceCreditsRepository _resourceCreditRepo;
        private readonly BillingEventsRepository _billingEventsRepo;
        /// <summary>
        /// Starts empty, so lookups made before Initialize find no definition and no credit is
        /// applied.
        /// </summary>
        private ICollection<IResourceCreditDefinition> _resourceCreditDefinitions;
        /// <summary>
        /// The Apply methods change RemainingCredit and AppliedCredit on these cached objects. New
        /// allocations are appended here, so the list grows during a run.
        /// </summary>
        private ICollection<IResourceCreditAllocation> _resourceCreditAllocations;

        public ResourceCreditCalculator(ISelbeLixBillingRepository db)
        {
            _billingEventsRepo = new BillingEventsRepository(db);
            _resourceCreditRepo = new ResourceCreditsRepository(db);
            _resourceCreditDefinitions = new List<IResourceCreditDefinition>();
            _resourceCreditAllocations = new List<IResourceCreditAllocation>();
        }

        public void Initialize(DateTime recordStartDate, DateTime recordEndDate)
        {
            // Keeps four kinds of definition: those that start inside the window, those that span
            // the whole window, and those that start after the window start and end within it.
            // Every subscription-based definition is also kept, whatever its dates.
            _resourceCreditDefinitions =
                _resourceCreditRepo.GetResourceCreditDefinitions(
                    x =>
                    (x.StartDate >= recordStartDate && x.StartDate < recordEndDate) ||
                    (x.StartDate <= recordStartDate && x.EndDate >= recordEndDate) ||
                    (x.StartDate > recordStartDate && x.EndDate <= recordEndDate) ||
                    (x.CreditFrequency == ResourceCreditFrequency.BySubscription))
                    .ToList();
            // Allocation months are compared after GetDateTimeAtThisMonth normalization, so
            // loading starts from that normalized value rather than from recordStartDate itself.
            var startDateOfMonth = recordStartDate.GetDateTimeAtThisMonth();

            _resourceCreditAllocations =
                _resourceCreditRepo.GetResourceCreditAllocations(x => x.StartDate >= startDateOfMonth).
                    ToList();
        }

        public decimal GetResourceCostCreditAllocationForMonth(
            string subscriptionId,
            DateTime recordDateTime)
        {
            // Matches by subscription and cost credit type only, so applied cost credit from all
            // of the subscription's definitions in the record's month is added together. Returns 0
            // when nothing matches.
            return _resourceCreditAllocations.Where(x => x.SubscriptionId == subscriptionId &&
                                                         x.StartDate.GetDateTimeAtThisMonth() ==
                                                         recordDateTime.GetDateTimeAtThisMonth()
                                                         && x.CreditType == ResourceCreditType.ResourceCost)
                                                         .Sum(x => x.AppliedCredit);
        }

        public decimal GetResourceCreditAllocationForMonth(
            string subscriptionId, 
            string serviceType,
            string providerName,
            string mrpName,
            DateTime recordDateTime,
            ResourceCreditType creditType)
        {
            var recordStartDate = recordDateTime.GetDateTimeAtThisMonth();
            // Month start plus the month's day count, used as an exclusive bound. For a record on
            // 15 March the window runs from the March value to that value plus 31 days.
            var recordEndDate = recordDateTime.GetDateTimeAtThisMonth()
                .AddDays(recordDateTime.GetDaysInMonth());

            // Collects only the ids of definitions that match every key and overlap the record's
            // month. These ids then select which allocations are summed.
            var resourceCreditDef =
                    _resourceCreditDefinitions
                    .Where(x => x.SubscriptionId == subscriptionId &&
                                x.ServiceType == serviceType &&
                                x.ProviderName == providerName &&
                                x.MeteredResourcePricingName == mrpName &&
                                x.CreditType == creditType &&
                                (
                                (x.StartDate >= recordStartDate && x.StartDate < recordEndDate) ||
                                (x.StartDate <= recordStartDate && x.EndDate >= recordEndDate) ||
                                (x.EndDate > recordStartDate && x.EndDate <= recordEndDate)
                                ))
                        .Select(x => x.Id).ToList();

            // Returns 0 when no definition matches or no matching allocation falls in that month.
            return
                _resourceCreditAllocations.Where(
                    x => resourceCreditDef.Contains(x.ResourceCreditDefinitionId) &&
                         x.StartDate.GetDateTimeAtThisMonth() == recordStartDate).Sum(x => x.AppliedCredit);
        }

        public bool ApplyResourceUnitCreditIfAvailable(
            IBillingHourlyRecord hourlyRecordIn,
            IMeteredResourcePricingData pricing,
            ISelbeLixBillingRepository db)
        {
            // For negative units, we do not need to check for credit allocation
            if (hourlyRecordIn.Units <= 0)
            {
                // Zero or negative units never consume credit and never raise a low-credit event.
                return false;
            }

            // resource credit is not defined.
            var resourceCreditDef = GetResourceCreditDefinition(pricing, hourlyRecordIn, ResourceCreditType.ResourceUnit);
            if (resourceCreditDef == null)
            {
                return false;
            }

            // May create and persist a new allocation for this month, carrying over last month's
            // remainder, before any credit is drawn.
            var resourceCreditAllocation = GetResourceCreditAllocation(resourceCreditDef, hourlyRecordIn);
            if (resourceCreditAllocation == null || resourceCreditAllocation.RemainingCredit <= 0)
            {
                return false;
            }
            // Draws as much as both the units and the remaining credit allow. For example, with
            // Units 5 and RemainingCredit 3, the draw is 3: remaining becomes 0, applied grows by
            // 3, and the low-credit event fires.
            var availableCredit = Math.Min((decimal)hourlyRecordIn.Units, resourceCreditAllocation.RemainingCredit);
            resourceCreditAllocation.RemainingCredit -= availableCredit;
            resourceCreditAllocation.AppliedCredit += availableCredit;

            // Log billing event for low credit
            if (resourceCreditAllocation.RemainingCredit <= 0)
            {
                // Fires only on the draw that empties the allocation. Later records for it stop at
                // the RemainingCredit <= 0 check above, so the event is not repeated in this run.
                AddResourceLowCreditBillingEvent(resourceCreditDef);
            }

            // True means some credit was applied, even if it covered only part of the units. The
            // hourly record itself is not changed here.
            return true;
        }

        public bool ApplyResourceCostCreditIfAvailable(
            IBillingHourlyRecord hourlyRecordIn,
            IMeteredResourcePricingData pricing,
            ISelbeLixBillingRepository db)
        {
            // For negative units, we do not need to check for credit allocation
            if (hourlyRecordIn.BillableCost <= 0)
            {
                return false; //when this hourlyRecord cost is zero and due to sub overage downgrade to zero cost rate plan, avoid create low credit billing event for that subscription
            }

            // resource credit is not defined.
            var resourceCreditDef = GetResourceCreditDefinition(pricing, hourlyRecordIn, ResourceCreditType.ResourceCost);
            if (resourceCreditDef == null)
            {
                return false;
            }

            var resourceCreditAllocation = GetResourceCreditAllocation(resourceCreditDef, hourlyRecordIn);
            if (resourceCreditAllocation == null || resourceCreditAllocation.RemainingCredit <= 0)
            {
                return false;
            }

            // The same draw-down as the unit version, but measured in cost. With BillableCost 2.50
            // and RemainingCredit 1.00, the draw is 1.00 and the allocation is exhausted.
            var availableCredit = Math.Min(hourlyRecordIn.BillableCost, resourceCreditAllocation.RemainingCredit);
            resourceCreditAllocation.RemainingCredit -= availableCredit;
            resourceCreditAllocation.AppliedCredit += availableCredit;

            // Log billing event for low credit
            if (resourceCreditAllocation.RemainingCredit <= 0)
            {
                AddResourceLowCreditBillingEvent(resourceCreditDef);
            }

            return true;
        }

        /// <summary>
        /// First looks for an allocation for this definition and subscription whose month is the
        /// record's month or later. If none is found, a new one is created according to the credit
        /// frequency. Returns null when no credit should be drawn.
        /// </summary>
        private IResourceCreditAllocation GetResourceCreditAllocation(
            IResourceCreditDefinition resourceCreditDef,
            IBillingHourlyRecord hourlyRecordIn)
        {
            IResourceCreditAllocation resourceCreditAllocation = null;
            try
            {
                // SingleOrDefault throws when more than one allocation matches. The catch below
                // turns that into a logged warning and a null result, so the caller applies no
                // credit.
                resourceCreditAllocation =
                    _resourceCreditAllocations.SingleOrDefault(
                        x =>
                        x.ResourceCreditDefinitionId == resourceCreditDef.Id &&
                        x.SubscriptionId == hourlyRecordIn.SubscriptionId &&
                        x.StartDate.GetDateTimeAtThisMonth() >= hourlyRecordIn.StartTime.GetDateTimeAtThisMonth());

                if (resourceCreditAllocation != null)
                {
                    return resourceCreditAllocation;
                }
            }
            catch (Exception e)
            {
                var message =
                    "Credit allocation is already complete for the month of this hourly record. " +
                    string.Format("\nSubscriptionId: {0} \nResourceCreditDefinitionId: {1} | ", hourlyRecordIn.SubscriptionId, resourceCreditDef.Id) +
                    "\nMeteredResourcePricingName: " + resourceCreditDef.MeteredResourcePricingName +
                    string.Format("\nLooks like we received old hourly record ({0}).", hourlyRecordIn.Id);

                // Returns null without creating an allocation, so the hourly record gets no
                // credit.
                Log.WriteWarning(UpdateSource, message, string.Format("Exception: {0}", e));
                return null;
            }

            // Monthly credits carry any unused remainder from the latest earlier allocation into a
            // new allocation for the record's month.
            if (resourceCreditDef.CreditFrequency == ResourceCreditFrequency.ByMonth) // Monthly based credit
            {
                // Find if there are any older allocations. If yes, carry over the allocation. If not
                // found, create a new allocation
                var lastAllocation =
                    _resourceCreditAllocations.OrderByDescending(x => x.StartDate).FirstOrDefault(
                        x => x.ResourceCreditDefinitionId == resourceCreditDef.Id &&
                             x.SubscriptionId == hourlyRecordIn.SubscriptionId &&
                             x.StartDate < hourlyRecordIn.StartTime);

                if (lastAllocation == null) // Check if there is any allocation in DB at start date
                {
                    // The in-memory list holds only allocations from the Initialize month onward,
                    // so earlier allocations are looked up across all allocations in the
                    // repository.
                    lastAllocation =
                        _resourceCreditRepo.GetResourceCreditAllocations()
                            .OrderByDescending(x => x.StartDate).FirstOrDefault(
                                x => x.ResourceCreditDefinitionId == resourceCreditDef.Id &&
                                     x.SubscriptionId == hourlyRecordIn.SubscriptionId &&
                                     x.StartDate < hourlyRecordIn.StartTime);
                }

                if (lastAllocation == null) // No Allocation was there. New subscription started mid of the month
                {
                    // With no earlier allocation, the new one starts with the definition's full
                    // Credit.
                    resourceCreditAllocation = AddResourceCreditAllocation(
                        resourceCreditDef.Credit,
                        0,
                        hourlyRecordIn.StartTime.GetDateTimeAtThisMonth(),
                        resourceCreditDef);
                    _resourceCreditAllocations.Add(resourceCreditAllocation);
                    return resourceCreditAllocation;
                }

                // Last allocation found. Update the allocation's end date to the last day of the month
                lastAllocation.EndDate = lastAllocation.StartDate.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();

                // An exhausted previous allocation is not carried forward. Returning null here
                // means no new allocation is created and no credit is applied.
                if (lastAllocation.RemainingCredit <= 0)
                {
                    return null;
                }

                // Carries over the remainder. For example, a Credit of 100 with 40 used last month
                // yields a new allocation with RemainingCredit 60.
                resourceCreditAllocation = AddResourceCreditAllocation(
                    lastAllocation.RemainingCredit,
                    0,
                    hourlyRecordIn.StartTime.GetDateTimeAtThisMonth(),
                    resourceCreditDef);
                _resourceCreditAllocations.Add(resourceCreditAllocation);
            }
            else if (resourceCreditDef.CreditFrequency == ResourceCreditFrequency.BySubscription) // Subscription based credit
            {
                // Subscription-based credits receive a fresh allocation of the full Credit for
                // each month that has none yet.
                resourceCreditAllocation = AddResourceCreditAllocation(
                    resourceCreditDef.Credit,
                    0,
                    hourlyRecordIn.StartTime.GetDateTimeAtThisMonth(),
                    resourceCreditDef);
                _resourceCreditAllocations.Add(resourceCreditAllocation);
            }

            // Stays null for any other credit frequency, so no credit is applied.
            return resourceCreditAllocation;
        }

        private IResourceCreditDefinition GetResourceCreditDefinition(
            IMeteredResourcePricingData pricing,
            IBillingHourlyRecord hourlyRecordIn,
            ResourceCreditType creditType)
        {
            // Picks the first definition that matches the keys and filter properties and whose
            // date range covers the record from StartTime to EndTime.
            return
                _resourceCreditDefinitions.FirstOrDefault(x => x.MeteredResourcePricingName
                                                               == pricing.MeteredResourceName
                                                               &&
                                                               x.SubscriptionId
                                                               == hourlyRecordIn.SubscriptionId
                                                               && x.ServiceType == hourlyRecordIn.ServiceType
                                                               && x.ProviderName
                                                               == hourlyRecordIn.ProviderName
                                                               && x.CreditType == creditType
                                                               &&
                                                               IsPropertiesMatched(
                                                                   x.FilterProperties,
                                                                   hourlyRecordIn.Properties)
                                                               && x.StartDate <= hourlyRecordIn.StartTime && x.EndDate >= hourlyRecordIn.EndTime);
        }

        private IResourceCreditAllocation AddResourceCreditAllocation(
            decimal remainingCredit,
            decimal appliedCredit,
            DateTime starTime,
            IResourceCreditDefinition resourceCreditDef)
        {
            // The object returned by the repository, not the one passed in, is what gets logged,
            // returned and cached. The end date falls back to SqlDateTime.MaxValue when the
            // definition has none.
            var allocationData = _resourceCreditRepo.AddResourceCreditAllocation(new ResourceCreditAllocationData
            {
                ResourceCreditDefinitionId = resourceCreditDef.Id,
                SubscriptionId = resourceCreditDef.SubscriptionId,
                CreditType = resourceCreditDef.CreditType,
                RemainingCredit = remainingCredit,
                AppliedCredit = appliedCredit,
                StartDate = starTime.GetDateTimeAtThisMonth(),
                EndDate = resourceCreditDef.EndDate ?? System.Data.SqlTypes.SqlDateTime.MaxValue.Value,
                UpdatedBy = UpdateSource,
                UpdatedTime = DateTime.Now
            });

            // BeforeApplyCredit is always the definition's full Credit, so a carried-over
            // allocation logs, for example, 100 before and 60 after.
            LogResourceCreditAllocationOperation(resourceCreditDef.Credit, allocationData.RemainingCredit, allocationData);
            return allocationData;
        }

        private void LogResourceCreditAllocationOperation(decimal beforeApplyCredit, decimal afterApplyCredit, IResourceCreditAllocation allocationData)
        {
            _resourceCreditRepo.AddResourceCreditOperation(new ResourceCreditOperationData
            {
                SubscriptionId = allocationData.SubscriptionId,
                ResourceCreditDefinitionId = allocationData.ResourceCreditDefinitionId,
                ResourceCreditAllocationId = allocationData.Id,
                BeforeApplyCredit = beforeApplyCredit,
                AfterApplyCredit = afterApplyCredit,
                CreditTypeString = allocationData.CreditTypeString,
                UpdatedTime = allocationData.UpdatedTime,
                UpdatedBy = allocationData.UpdatedBy
            });
        }

        private void AddResourceLowCreditBillingEvent(IResourceCreditDefinition resourceCreditDef)
        {
            // The definition's filter properties, with a SubscriptionId entry added, become the
            // event's custom properties. A new dictionary is used when the filter properties are
            // null.
            IDictionary<string, string> customProperties = resourceCreditDef.FilterProperties ??
                                                           new Dictionary<string, string>();
            customProperties["SubscriptionId"] = resourceCreditDef.SubscriptionId;

            // ResourceId carries the definition's filter JSON, and CreatedTime is UTC, unlike the
            // local time used on allocations.
            _billingEventsRepo.AddBillingEvent(new BillingEventData
            {
                SubscriptionId = resourceCreditDef.SubscriptionId,
                ProviderName = resourceCreditDef.ProviderName,
                ResourceType = resourceCreditDef.ServiceType,
                ResourceId = resourceCreditDef.FilterPropertiesJson,
                CustomProperties = customProperties,
                EventType = BillingEventType.ResourceLowCredit,
                Status = BillingEventStatus.Received,
                CreatedTime = DateTime.UtcNow
            });
        }
        
        /// <summary>
        /// A null filter matches every record. Otherwise each filter key must exist in the record,
        /// and its value must be equal unless the filter value is "*". For example, {Size:"*"}
        /// matches {Size:"Small"} but not a record without Size. An empty filter matches
        /// everything.
        /// </summary>
        public static bool IsPropertiesMatched(IDictionary<string, string> filterProperties,
            IDictionary<string, string> recordProperty)
        {
            if (filterProperties == null)
            {
                return true;
            }

            foreach (var prop in filterProperties)
            {
                if (!recordProperty.ContainsKey(prop.Key) || (prop.Value != "*" && recordProperty[prop.Key] != prop.Value))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
