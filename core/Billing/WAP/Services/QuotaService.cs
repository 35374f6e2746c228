/*
 * Manages billing quotas: add, clone, update and delete, plus lookups by id, the full output list
 * and a CSP-enabled filter over subscription ids. Every method opens its own repository, wraps it
 * in a QuotaRepository and disposes the repository at the end, so nothing is kept between calls.
 * The four write methods return the QuotaProcessingStatusEnum computed by QuotaRepository. They
 * call SaveChanges whatever that status is, then return it.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using System.Collections.Generic;

namespace SelbeLix.Billing.WAP.Services
{
    class QuotaService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        public QuotaService(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        public QuotaProcessingStatusEnum AddQuota(string name, BillingQuotaSettings billingQuotaSettings)
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                // The status is taken before SaveChanges runs. If saving throws, the exception
                // escapes and this status is never returned.
                var quotaStatus = quotaRepo.AddQuota(name, billingQuotaSettings);
                repo.SaveChanges();
                return quotaStatus;
            }
        }

        public QuotaProcessingStatusEnum CloneQuota(int quotaId, string name)
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                // Cloning quotaId under name is left to QuotaRepository, and nothing it adds is
                // stored until SaveChanges runs on the next line.
                var quotaStatus = quotaRepo.CloneQuota(quotaId, name);
                repo.SaveChanges();
                return quotaStatus;
            }
        }

        public QuotaProcessingStatusEnum UpdateQuota(BillingQuotaIn quotaIn)
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                var quotaStatus = quotaRepo.UpdateQuota(quotaIn);
                repo.SaveChanges();
                return quotaStatus;
            }
        }

        public QuotaProcessingStatusEnum DeleteQuota(int quotaId)
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                var quotaStatus = quotaRepo.DeleteQuota(quotaId);
                repo.SaveChanges();
                return quotaStatus;
            }
        }

        /// <summary>
        /// None of the lookup methods from here on call SaveChanges. The objects they return come
        /// from a repository that is disposed as the method returns.
        /// </summary>
        public IQuotaData GetQuotaById(int quotaId)
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                return quotaRepo.GetQuotaById(quotaId);
            }
        }

        public BillingQuotaSettings GetBillingQuotaSettingsById(int quotaId)
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                return quotaRepo.GetBillingQuotaSettingsById(quotaId);
            }
        }

        public List<BillingQuotaOut> GetBillingQuotaListOut()
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                return quotaRepo.GetBillingQuotaListOut();
            }
        }

        /// <summary>
        /// Passes the caller's subscription id list to QuotaRepository, which returns the ids it
        /// treats as CSP enabled.
        /// </summary>
        public List<string> GetCspEnabledSubscriptions(List<string> subscriptionIdList)
        {
            using (var repo = _repoFactory.Create())
            {
                var quotaRepo = new QuotaRepository(repo);
                return quotaRepo.GetCspEnabledSubscriptions(subscriptionIdList);
            }
        }

    }
}
