/*
 * Reads and changes exclusive subscription credits and subscription properties through a
 * repository created fresh for each call. Every write method follows the same steps: one
 * repository operation, then SaveChanges, then dispose. Each change is therefore committed on its
 * own, and a failing call leaves changes saved by earlier calls in place.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System.Collections.Generic;

namespace SelbeLix.Billing.WAP.Services
{
    public class ExclusiveSubscriptionCreditsService
    {

        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
        public ExclusiveSubscriptionCreditsService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// This is a read, so there is no SaveChanges, and the list comes back as the repository
        /// builds it.
        /// </summary>
        public List<SubscriptionPropertiesOut> GetSubscriptionPropertiesWithExclusiveCredits(string subscripitonId)
        {
            using (var repo = _repositoryFactory.Create())
            {                
                return repo.GetSubscriptionPropertiesWithExclusiveCredits(subscripitonId);
            }
        }

        public void AddExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.AddExclusiveSubscriptionCredits(creditsIn);
                repo.SaveChanges();
            }
        }
        /// <summary>
        /// Only SubscriptionId and PromotionType from the input choose what is deleted; the input's
        /// other fields are ignored here.
        /// </summary>
        public void DeleteExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.DeleteExclusiveSubscriptionCredits(creditsIn.SubscriptionId, creditsIn.PromotionType);
                repo.SaveChanges();
            }
        }

        public void DeleteExclusiveSubscriptionCreditsById(int id)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.DeleteExclusiveSubscriptionCreditsById(id);
                repo.SaveChanges();
            }
        }
        public void DeleteSubscriptionPropertyById(int id)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.DeleteSubscriptionPropertyById(id);
                repo.SaveChanges();
            }
        }

        /// <summary>
        /// The input's Id is cast to int and used as the key of the record to update, while the
        /// whole input is passed along as the new values.
        /// </summary>
        public void UpdateExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            using (var repo = _repositoryFactory.Create())
            {
                repo.UpdateExclusiveSubscriptionCredits((int)creditsIn.Id, creditsIn);
                repo.SaveChanges();
            }
        }

    }
}
