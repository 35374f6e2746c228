/*
 * Reports how much of a resource credit a subscription has left, and stores new credit
 * definitions. The lookup picks the best-matching credit definition and starts from its full
 * credit, or from zero if it has expired. It then replaces that figure with the remaining amount
 * of an allocation for the current month, when one exists.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System;
using System.Linq;

namespace SelbeLix.Billing.WAP.Services
{
    class ResourceCreditsService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        public ResourceCreditsService(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        public RemainingResourceCreditOut GetRemainingResourceCredit(RemainingResourceCreditIn resourceCreditIn)
        {
            using (var repo = _repoFactory.Create())
            {
                var resourceCreditsRepo = new ResourceCreditsRepository(repo);

                // Subscription, credit type and pricing name are filtered in the repository query.
                // The credit types are compared as ints, so the two enum types match by number.
                // ToList then brings the rows into memory so IsPropertiesMatched can test the
                // filter properties, and the match with the latest EndDate wins.
                var creditDef = resourceCreditsRepo.GetResourceCreditDefinitions(
                    cd => cd.SubscriptionId == resourceCreditIn.SubscriptionId &&
                    (int)cd.CreditType == (int)resourceCreditIn.CreditType &&
                    cd.MeteredResourcePricingName == resourceCreditIn.MeteredResourcePricingName)
                    .OrderByDescending(x => x.EndDate)
                    .ToList()
                    .Where(x => ResourceCreditCalculator.IsPropertiesMatched(x.FilterProperties, resourceCreditIn.FilterProperties))
                    .FirstOrDefault();
                if (creditDef == null)
                {
                    return null;
                }

                DateTime dateNow = DateTime.UtcNow;
                // A definition counts as expired when its EndDate is not after the current UTC
                // time. For example, one with Credit 100 that has already ended starts at 0, while
                // one ending later starts at 100.
                RemainingResourceCreditOut remainingCredit = new RemainingResourceCreditOut()
                {
                    ResourceCreditDefinitionId = creditDef.Id,
                    MeteredResourcePricingName = creditDef.MeteredResourcePricingName,
                    RemainingCredit = (creditDef.EndDate > dateNow) ? creditDef.Credit : 0,
                    ExpiryDate = creditDef.EndDate
                };
                // Picks the first allocation whose StartDate gives the same GetDateTimeAtThisMonth
                // value as now. When found, its RemainingCredit overrides the figure above even
                // for an expired definition; for example, 0 becomes 40 when that allocation holds
                // 40.
                var currentCreditAllocation = resourceCreditsRepo.GetResourceCreditAllocations(x => x.ResourceCreditDefinitionId == creditDef.Id).
                            ToList().
                            Where(x =>
                                {
                                    return x.StartDate.GetDateTimeAtThisMonth() == dateNow.GetDateTimeAtThisMonth();
                                }).FirstOrDefault();
                if (currentCreditAllocation != null)
                {
                    remainingCredit.RemainingCredit = currentCreditAllocation.RemainingCredit;
                }
                return remainingCredit;
            }
        }

        public IResourceCreditDefinition AddResourceCreditDefinition(IResourceCreditDefinition creditDefinition)
        {
            using (var repo = _repoFactory.Create())
            {
                var resourceCreditsRepo = new ResourceCreditsRepository(repo);
                var def = resourceCreditsRepo.AddResourceCreditDefinition(creditDefinition);
                repo.SaveChanges();
                return def;
            }
        }
    }
}
