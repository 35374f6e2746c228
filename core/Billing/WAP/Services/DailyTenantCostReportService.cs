/*
 * Serves daily tenant cost trend lists for three scopes: admin-wide, a single tenant, and a
 * tenant's selected subscriptions. Each method opens its own repository from the factory, wraps it
 * in a DailyTenantCostReportRepository and passes the input straight through, so no state is
 * shared between calls.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.Billing.WAP.Services
{
    class DailyTenantCostReportService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        public DailyTenantCostReportService(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        public List<DailyTenantCostTrend> GetDailyTenantCostReportTrendForAdmin(DailyTenantCostTrendInForAdmin dataIn)
        {
            // These are reads only, with no SaveChanges. The list is fetched before the using
            // block disposes the repository, as the method returns.
            using (var repo = _repoFactory.Create())
            {
                var reportRepo = new DailyTenantCostReportRepository(repo);
                return reportRepo.GetDailyTenantCostReportTrendForAdmin(dataIn);
            }
        }

        public List<DailyTenantCostTrend> GetDailyTenantCostReportTrendForTenant(DailyTenantCostTrendInForTenant dataIn)
        {
            using (var repo = _repoFactory.Create())
            {
                var reportRepo = new DailyTenantCostReportRepository(repo);
                return reportRepo.GetDailyTenantCostReportTrendForTenant(dataIn);
            }
        }

        public List<DailyTenantCostTrend> GetDailyTenantCostReportTrendForTenantSubscriptions(DailyTenantCostTrendInForTenantSubscriptions dataIn)
        {
            using (var repo = _repoFactory.Create())
            {
                var reportRepo = new DailyTenantCostReportRepository(repo);
                return reportRepo.GetDailyTenantCostReportTrendForTenantSubscriptions(dataIn);
            }
        }
    }
}
