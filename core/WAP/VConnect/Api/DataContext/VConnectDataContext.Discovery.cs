/*
 * Stores and queries discovery jobs and the resources they found, through the DiscoveryJobs and
 * DiscoveredResources sets of this Entity Framework context. Each write method calls SaveChanges
 * at once, so each call is its own unit of work. Listing methods return rows newest first by Id
 * and take an optional upper-bound Id as a paging cursor. The all-time summaries build on
 * GetUniqueDiscoveredResources, which keeps only the newest row for each SourceUniqueId and
 * projects rows to DiscoveredResourceOut through Project.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        public void DeleteDiscoveryJob(long jobId)
        {
            // An unknown id is ignored rather than raising an error; Any followed by Single costs
            // two queries.
            if (this.DiscoveryJobs.Any(r => r.Id == jobId))
            {
                var job = this.DiscoveryJobs.Single(r => r.Id == jobId);
                this.DiscoveryJobs.Remove(job);
                this.SaveChanges();
            }
        }

        public IDiscoveredResourceData AddDiscoveredResource(IDiscoveredResourceData data)
        {
            // The returned object is the tracked entity that was added, so values the store fills
            // in on save show up on it after SaveChanges.
            var newResource = this.DiscoveredResources.Add(new DiscoveredResourceData(data));
            this.SaveChanges();
            return newResource;
        }

        public void UpdateDiscoveredResource(IDiscoveredResourceData data)
        {
            // Single throws if no row has data.Id; the mapper copies onto the tracked entity, so
            // SaveChanges writes only what changed.
            var target = this.DiscoveredResources.Single(r => r.Id == data.Id);
            DataMapper.Map<IDiscoveredResourceData, DiscoveredResourceData>(data, target);
            this.SaveChanges();
        }

        public void DeleteDiscoveredResource(long discoveredResourceId)
        {
            if (this.DiscoveredResources.Any(r => r.Id == discoveredResourceId))
            {
                var resource = this.DiscoveredResources.Single(r => r.Id == discoveredResourceId);
                this.DiscoveredResources.Remove(resource);
                this.SaveChanges();
            }
        }

        public int CountDiscoveryJobs()
        {
            return DiscoveryJobs.Count();
        }

        public int CountDiscoveredResources(long jobId)
        {
            return DiscoveredResources.Count(r => r.DiscoveryJobId == jobId);
        }

        public IEnumerable<IDiscoveryJobData> GetPlatformDiscoveryJobsLatest(int platformConnectionId, int take = 10, long? lessThanOrEqualId = null)
        {
            var discoveredResources = this.DiscoveredResources.Where(r => r.PlatformConnectionId == platformConnectionId);

            if (lessThanOrEqualId.HasValue)
            {
                discoveredResources = discoveredResources.Where(r => r.DiscoveryJobId <= lessThanOrEqualId.Value);
            }

            // Job ids are taken from resources, so jobs that found nothing for this connection are
            // left out. Example: resource job ids 3, 7, 7 and 9 with a cursor of 8 and take 2 give
            // 3, 7, 7, then 3 and 7, then 7 and 3.
            IList<long?> jobIds = discoveredResources.Select(r => r.DiscoveryJobId).Distinct().OrderByDescending(r => r).Take(take).ToList();
            List<IDiscoveryJobData> response = new List<IDiscoveryJobData>();

            foreach (var jobId in jobIds)
            {
                // One query runs for each job id, in the descending order chosen above.
                response.Add(this.DiscoveryJobs.Single(j => j.Id == jobId));
            }

            return response;
        }

        public IEnumerable<IDiscoveryJobData> GetDiscoveryJobsLatest(int take = 10, long? lessThanOrEqualId = null)
        {
            var discoveryJobs = this.DiscoveryJobs.AsQueryable();

            if (lessThanOrEqualId.HasValue)
            {
                discoveryJobs = discoveryJobs.Where(r => r.Id <= lessThanOrEqualId.Value);
            }

            // The row whose Id equals the cursor is included in the page.
            return discoveryJobs.OrderByDescending(r => r.Id).Take(take).ToList();
        }

        public IDiscoveryJobData GetDiscoveryJob(long jobId)
        {
            return this.DiscoveryJobs.SingleOrDefault(r => r.Id == jobId);
        }

        public IEnumerable<DiscoveredResourceOut> GetPlatformDiscoveredResources(int platformConnectionId, long jobId, long greaterThanOrEqualId = 0, int take = 100)
        {
            // The lowest take Ids at or above the cursor are picked first and only then reversed.
            // Example: Ids 5 to 9, cursor 6 and take 2 give 6 and 7, returned as 7 then 6.
            var discovered = this.DiscoveredResources.Where(r => r.PlatformConnectionId == platformConnectionId && r.DiscoveryJobId == jobId && r.Id >= greaterThanOrEqualId).OrderBy(r => r.Id).Take(take).OrderByDescending(r => r.Id);
            return Project(discovered).ToList();
        }

        public DataTablesQueryResult<DiscoveredResourceOut> GetFilteredPlatformDiscoveredResources(DiscoveredResourceQuery discoveredResourceFilter, int platformConnectionId, long jobId, int skipCount = 0, int take = 100)
        {
            var response = new DataTablesQueryResult<DiscoveredResourceOut>();
            var query = this.DiscoveredResources.Where(r => r.PlatformConnectionId == platformConnectionId && r.DiscoveryJobId == jobId).OrderByDescending(r => r.Id).AsQueryable();

            // TotalRecords counts rows before the search filter and RecordsFiltered counts them
            // after it, so both figures describe the unpaged set.
            response.TotalRecords = query.Count();

            query = this.SearchDiscoveredResources(discoveredResourceFilter, query);

            response.RecordsFiltered = query.Count();

            if (query != null)
            {
                // Skip and Take page over the descending Id order set when the query was built.
                query = query.Skip(skipCount).Take(take);
            }
            
            response.Items = Project(query).ToList();

            return response;
        }

        public IEnumerable<DiscoveredResourceOut> GetUniqueDiscoveredResources(int take = 1000, long? lessThanOrEqualId = null)
        {
            List<string> uniqueIds;

            var discoveredResources = this.DiscoveredResources.AsQueryable();
            
            if (lessThanOrEqualId.HasValue)
            {
                // Groups rows by SourceUniqueId and sorts the groups by their highest Id, so the
                // identities seen most recently come first, limited to take keys.
                uniqueIds = this.DiscoveredResources.Where(r => r.Id <= lessThanOrEqualId).GroupBy(r => r.SourceUniqueId).OrderByDescending(g => g.Max(r => r.Id)).Select(g => g.Key).Take(take).ToList();
            }
            else
            {
                uniqueIds = this.DiscoveredResources.GroupBy(r => r.SourceUniqueId).OrderByDescending(g => g.Max(r => r.Id)).Select(g => g.Key).Take(take).ToList();
            }

            List<DiscoveredResourceOut> discoveredResourceTypes = new List<DiscoveredResourceOut>();

            foreach (var uniqueId in uniqueIds)
            {
                // One query runs for each key, and it picks the newest row for that identity.
                discoveredResources = this.DiscoveredResources.OrderByDescending(r => r.Id).Where(r => r.SourceUniqueId == uniqueId);

                var result = Project(discoveredResources).FirstOrDefault();

                discoveredResourceTypes.Add(result);
            }

            return discoveredResourceTypes;
        }

        public DiscoveryResourceTypesSummary GetDiscoveredResourceTypeSummary()
        {
            DiscoveryResourceTypesSummary response = new DiscoveryResourceTypesSummary();

            // Counts cover only the unique resources within the default limit of 1000, not every
            // row.
            var resourceTypes = this.GetUniqueDiscoveredResources().GroupBy(r => r.ResourceType).Select(g => new { ResourceType = g.Key, Count = g.Count() });

            foreach (var resource in resourceTypes)
            {
                response.Add(resource.ResourceType, resource.Count);
            }

            return response;
        }

        public DiscoveryResourceTypesSummary GetDiscoveredResourceTypeSummary(long jobId)
        {
            DiscoveryResourceTypesSummary response = new DiscoveryResourceTypesSummary();

            // Unlike the overload without a job id, this counts every row of the job without
            // removing duplicates by SourceUniqueId.
            var resourceTypes = this.DiscoveredResources.Where(r => r.DiscoveryJobId == jobId).GroupBy(r => r.ResourceType).Select(g => new { ResourceType = g.Key, Count = g.Count() });

            foreach (var resource in resourceTypes)
            {
                response.Add(resource.ResourceType, resource.Count);
            }

            return response;
        }

        public Dictionary<string, DiscoveryResourceTypesSummary> GetDiscoveredConnectionSummary()
        {
            Dictionary<string, DiscoveryResourceTypesSummary> response = new Dictionary<string, DiscoveryResourceTypesSummary>();
            
            var connectionResourceTypeCounts = this.GetUniqueDiscoveredResources().GroupBy(r => new { r.PlatformConnectionId, r.PlatformConnectionType, r.ResourceType }).Select(g => new { ConnectionId = g.Key.PlatformConnectionId, ConnectionType = g.Key.PlatformConnectionType, ResourceType = g.Key.ResourceType, Count = g.Count() });

            foreach (var connection in connectionResourceTypeCounts)
            {
                // Builds a key from the connection type and id, so type "X" with id 4 gives "X-4".
                var key = string.Format("{0}-{1}", connection.ConnectionType, connection.ConnectionId);
                
                if (!response.ContainsKey(key))
                {
                    response.Add(key, new DiscoveryResourceTypesSummary());
                }

                // Grouping by connection and resource type yields each pair once, so each resource
                // type is added once under a key.
                response[key].Add(connection.ResourceType, connection.Count);
            }

            return response;
        }
    }
}
