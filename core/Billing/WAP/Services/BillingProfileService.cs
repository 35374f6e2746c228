/*
 * Maps billing profiles to subscriptions and reads the mapping back, delegating both operations to
 * a BillingProfilesRepository built over one repository taken from the factory.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.Billing.WAP.Services
{
    public class BillingProfileService
    {
        private readonly BillingProfilesRepository billingProfilesRepository;
        public BillingProfileService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            // The repository is created once here, so every call on this instance shares it.
            this.billingProfilesRepository = new BillingProfilesRepository(repositoryFactory.Create());
        }

        public void MapBillingProfileToSubscription(BillingProfileIn billingProfileIn)
        {
            this.billingProfilesRepository.MapBillingProfileToSubscription(billingProfileIn);
        }

        public string GetMappedBillingProfileForSubscription(string subscriptionId)
        {
            return this.billingProfilesRepository.GetMappedBillingProfileIdForSubscription(subscriptionId);
        }
    }
}
