/*
 * Read-side queries over discovered resources and discovery jobs, returning projected output rows
 * or DataTables-style results with total and filtered counts. Each query starts from the
 * DiscoveredResources or DiscoveryJobs set, orders by id, applies an optional id bound or search
 * filter, then pages with Skip and Take before passing rows to Project. The "Latest" resource
 * methods first group resources by platform connection and take the highest discovery job id per
 * connection, then fetch that job's rows for each connection. Searching goes through
 * SearchDiscoveredResources on a query, or SearchDiscoveredResourcesLatest on an in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        public IEnumerable<DiscoveredResourceOut> GetDiscoveredResources(long jobId, long greaterThanOrEqualId = 0, int take = 100)
        {
            // Ids are inclusive from greaterThanOrEqualId, in ascending order, so the caller can
            // pass the largest id seen plus one to get the next page.
            var res = DiscoveredResources.Where(r => r.DiscoveryJobId == jobId && r.Id >= greaterThanOrEqualId).OrderBy(r => r.Id).Take(take);
            // ToList runs the query here, so the caller receives a materialized list rather than a
            // deferred query.
            return Project(res).ToList();
        }

        public DataTablesQueryResult<DiscoveredResourceOut> GetFilteredDiscoveredResources(DiscoveredResourceQuery discoveredResourceFilter, long jobId, int skipCount = 0, int take = 100)
        {
            var result = new DataTablesQueryResult<DiscoveredResourceOut>();
            var res = DiscoveredResources.Where(r => r.DiscoveryJobId == jobId).OrderByDescending(r => r.Id).AsQueryable();
            // TotalRecords is counted before the search filter and RecordsFiltered after it; each
            // Count is its own database query.
            result.TotalRecords = res.Count();
            res = SearchDiscoveredResources(discoveredResourceFilter, res);
            result.RecordsFiltered = res.Count();
            // Paging comes after both counts so they cover every matching row, not just the page;
            // with skipCount 200 and take 100 this returns the 201st to 300th newest rows.
            res = res?.Skip(skipCount).Take(take);
            result.Items = Project(res).ToList();
            return result;
        }

        public IEnumerable<DiscoveredResourceOut> GetAllDiscoveredResources(long? lessThanOrEqualId = null, int take = 100)
        {
            // Without a bound the rows also come back newest first. With a bound they are newest
            // first, so the caller can pass the smallest id seen to get the next page.
            var res = lessThanOrEqualId.HasValue
                    ? DiscoveredResources.OrderByDescending(r => r.Id).Where(r => r.Id <= lessThanOrEqualId).Take(take)
                    : DiscoveredResources.OrderByDescending(r => r.Id).Take(take);
            return Project(res).ToList();
        }

        /// <summary>
        /// Same steps as the job-scoped version, but across resources from every job.
        /// </summary>
        public DataTablesQueryResult<DiscoveredResourceOut> GetAllFilteredDiscoveredResources(DiscoveredResourceQuery discoveredResourceFilter,int skipCount = 0, int take = 100)
        {
            var result = new DataTablesQueryResult<DiscoveredResourceOut>();
            var res = DiscoveredResources.OrderByDescending(r => r.Id).AsQueryable();
            result.TotalRecords = res.Count();
            res = SearchDiscoveredResources(discoveredResourceFilter, res);
            result.RecordsFiltered = res.Count();
            res = res?.Skip(skipCount).Take(take);
            result.Items = Project(res).ToList();
            return result; 
        }
        public IEnumerable<DiscoveredResourceOut> GetDiscoveredResourcesLatest(long? lessThanOrEqualId = null, int take = 100)
        {
            var res = DiscoveredResources.AsQueryable();
            List<DiscoveryConnectionJob> discoveryConnectionJobs = new List<DiscoveryConnectionJob>();

            // For each PlatformConnectionId the largest DiscoveryJobId becomes that connection's
            // latest job; with rows from jobs 3 and 7 on one connection, JobId is 7. With a bound,
            // only rows at or below that id are grouped.
            discoveryConnectionJobs = lessThanOrEqualId.HasValue
                    ? discoveryConnectionJobs = DiscoveredResources.OrderByDescending(r => r.Id).Where(r => r.Id <= lessThanOrEqualId)
                    .GroupBy(r => r.PlatformConnectionId).Select(g => new DiscoveryConnectionJob { ConnectionId = g.Key, JobId = g.Max(v => v.DiscoveryJobId.Value) }).ToList()
                    : DiscoveredResources.GroupBy(r => r.PlatformConnectionId).Select(g => new DiscoveryConnectionJob { ConnectionId = g.Key, JobId = g.Max(v => v.DiscoveryJobId.Value) }).ToList();

            List<DiscoveredResourceOut> resources = new List<DiscoveredResourceOut>();
            foreach (var connJob in discoveryConnectionJobs)
            {
                // The query is rebuilt from DiscoveredResources on every pass so one connection's
                // filter does not stack onto the next.
                res = lessThanOrEqualId.HasValue
                    ? DiscoveredResources.OrderByDescending(r => r.Id).Where(r => r.Id <= lessThanOrEqualId)
                    : DiscoveredResources.OrderByDescending(r => r.Id);


                // take limits each connection separately, so three connections with take 100 can
                // return up to 300 rows.
                res = res.Where(r => r.PlatformConnectionId == connJob.ConnectionId && r.DiscoveryJobId == connJob.JobId)
                    .Take(take);

                var resDiscResources = Project(res);
                resources.AddRange(resDiscResources);

            }
            // Rows are appended connection by connection, so the list is not sorted by id across
            // connections.
            return resources;
        }

        public DataTablesQueryResult<DiscoveryJobOut> GetDiscoveredJobsLatest(DiscoveryJobQuery data)
        {

            var result = new DataTablesQueryResult<DiscoveryJobOut>();
            var jobs = DiscoveryJobs.AsQueryable();
            // Start and Length are optional; when absent the first page of 100 jobs is returned.
            var jobsSkip = data.Start ?? 0;
            var jobsTake = data.Length ?? 100;
            jobs = jobs.OrderByDescending(r => r.Id);
            result.TotalRecords = jobs.Count();
            // No filter is applied to jobs, so the filtered count equals the total.
            result.RecordsFiltered = result.TotalRecords;
            jobs = jobs.Skip(jobsSkip).Take(jobsTake);
            // AsEnumerable moves the projection into memory, so the DiscoveryJobOut constructor
            // runs only on the fetched page.
            result.Items = jobs.AsEnumerable().Select(x => new DiscoveryJobOut(x)).ToList();
            return result;
        }

        public DataTablesQueryResult<DiscoveredResourceOut> GetFilteredDiscoveredResourcesLatest(DiscoveredResourceQuery discoveredResourceFilter, int skipCount = 0, int take = 100)
        {
            List<DiscoveredResourceOut> res = new List<DiscoveredResourceOut>();
            DataTablesQueryResult<DiscoveredResourceOut> result = new DataTablesQueryResult<DiscoveredResourceOut>();
            // Same latest-job grouping as above, with no id bound.
            List<DiscoveryConnectionJob> discoveryConnectionJobs = DiscoveredResources.GroupBy(r => r.PlatformConnectionId)
                .Select(g => new DiscoveryConnectionJob { ConnectionId = g.Key, JobId = g.Max(v => v.DiscoveryJobId.Value) }).ToList();
            var resQ = DiscoveredResources.AsQueryable();
            foreach (var connJob in discoveryConnectionJobs)
            {
                resQ = DiscoveredResources.OrderByDescending(r => r.Id);

                resQ = resQ.Where(r => r.PlatformConnectionId == connJob.ConnectionId && r.DiscoveryJobId == connJob.JobId);
                // Each latest job's rows are loaded in full without a limit; paging happens later
                // in memory.
                res.AddRange(Project(resQ));

            }
            // From here on, counting and searching work on the in-memory list instead of the
            // database.
            result.TotalRecords = res.Count();
            res = SearchDiscoveredResourcesLatest(discoveredResourceFilter, res);

            result.RecordsFiltered = res.Count();
            // Re-sorting by Id merges the per-connection blocks into one newest-first order before
            // Skip and Take pick the page.
            result.Items =
                res.OrderByDescending(r => r.Id)
                .Skip(skipCount)
                .Take(take)
                .ToList();
            return result;
        }

    }
}
