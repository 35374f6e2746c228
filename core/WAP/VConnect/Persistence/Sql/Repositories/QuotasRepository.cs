/*
 * Reads and writes quota definitions through the shared repository context. Every read eager-loads
 * each quota's QuotaSettings. AddQuota and DeleteQuota save immediately, while other edits wait
 * for an explicit SaveChanges call.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Data.Quota;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    public class QuotasRepository
    {
        private readonly IVConnectRepository _dbContext;

        public QuotasRepository(IVConnectRepository dbContext)
        {
            _dbContext = dbContext;
        }

        public List<QuotaData> GetQuotas()
        {
            return _dbContext.Quotas.Include("QuotaSettings").ToList();
        }

        public QuotaData GetQuota(int quotaId)
        {
            // Returns null when no quota has this Id; GetQuotaById below runs the same query.
            return _dbContext.Quotas.Include("QuotaSettings").FirstOrDefault(x => x.Id == quotaId);
        }

        public QuotaData GetQuotaByName(string name)
        {
            return _dbContext.Quotas.Include("QuotaSettings").FirstOrDefault(x => x.Name == name);
        }

        public QuotaData GetQuotaById(int id)
        {
            return _dbContext.Quotas.Include("QuotaSettings").FirstOrDefault(x => x.Id == id);
        }

        public QuotaData AddQuota(QuotaData quota)
        {
            _dbContext.Quotas.Add(quota);
            _dbContext.SaveChanges();
            return quota;
        }

        public void DeleteQuota(QuotaData quota)
        {
            _dbContext.Quotas.Remove(quota);
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Persists edits made to quotas fetched from this repository, such as changed
        /// QuotaSettings, and returns the context's result.
        /// </summary>
        public int SaveChanges()
        {
            return _dbContext.SaveChanges();
        }
    }
}
