/*
 * Serves discovered-resource records over HTTP. Every action first calls
 * RepositoryFactory.ValidateDbSetting and, when that fails, returns null, zero or nothing without
 * opening a repository. Otherwise it opens a repository in a using block, so the repository is
 * disposed as the action returns. List results are copied with ToList inside that block. The
 * ResourceData action turns stored bytes into a JSON string and, for website and database types,
 * replaces connection strings with sanitized versions first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;

namespace SelbeLix.Api.Controllers
{
    public class DiscoveredResourcesController : AdminTenantCommonController
    {
        public DiscoveredResourcesController()
            : base(true) { }

        [HttpGet]
        [ActionName("All")]
        public List<DiscoveredResourceOut> GetAllDiscoveredResources(long? lessThanOrEqualId = null,
            int take = 100)
        {
            // When the database setting fails validation the caller gets a null body rather than
            // an empty list, so clients must handle both.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                // ToList enumerates the results while the repository is still open, before the
                // using block disposes it.
                return repository.GetAllDiscoveredResources(lessThanOrEqualId, take)
                    .ToList();
            }
        }

        [HttpGet]
        [ActionName("Count")]
        public int CountDiscoveredResources(long jobId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return 0;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.CountDiscoveredResources(jobId);
            }
        }

        [HttpGet]
        [ActionName("Unique")]
        public List<DiscoveredResourceOut> GetUniqueDiscoveredResources(int take = 1000, long? lessThanOrEqualId = null)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.GetUniqueDiscoveredResources(take, lessThanOrEqualId)
                    .ToList();
            }
        }

        [HttpGet]
        [ActionName("JobSummary")]
        public DiscoveryResourceTypesSummary GetDiscoveredResourceTypeSummaryForJob(long jobId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.GetDiscoveredResourceTypeSummary(jobId);
            }
        }

        [HttpGet]
        [ActionName("Summary")]
        public DiscoveryResourceTypesSummary GetDiscoveredResourceTypeSummary()
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.GetDiscoveredResourceTypeSummary();
            }
        }

        [HttpGet]
        [ActionName("ConnectionSummary")]
        public Dictionary<string, DiscoveryResourceTypesSummary> GetDiscoveredConnectionSummary()
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.GetDiscoveredConnectionSummary();
            }
        }

        [HttpGet]
        [ActionName("JobResources")]
        public List<DiscoveredResourceOut> GetDiscoveredResources(long jobId, long greaterThanOrEqualId = 0, int take = 100)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.GetDiscoveredResources(jobId, greaterThanOrEqualId, take)
                    .ToList();
            }
        }

        [HttpGet]
        [ActionName("PlatformConnectionResources")]
        public List<DiscoveredResourceOut> GetPlatformDiscoveredResources(int platformConnectionId, long jobId, long greaterThanOrEqualId = 0, int take = 100)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.GetPlatformDiscoveredResources(platformConnectionId, jobId, greaterThanOrEqualId, take)
                    .ToList();
            }
        }

        [HttpPost]
        [ActionName("Latest")]
        public DataTablesQueryResult<DiscoveredResourceOut> GetFilteredDiscoveredResourcesLatest(DiscoveredResourceQuery queryIn)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                // A missing request body leaves queryIn null, so it is swapped for an empty query
                // before Start and Length are read.
                queryIn = queryIn ?? new DiscoveredResourceQuery();

                // Unset paging falls back to offset 0 and page size 100; for example, Start null
                // and Length 25 passes 0 and 25.
                return repository.GetFilteredDiscoveredResourcesLatest(queryIn, queryIn.Start ?? 0, queryIn.Length ?? 100);
            }
        }

        [HttpPost]
        [ActionName("All")]
        public DataTablesQueryResult<DiscoveredResourceOut> GetFilteredDiscoveredResources([FromBody] DiscoveredResourceQuery queryIn)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                queryIn = queryIn ?? new DiscoveredResourceQuery();
                // JobId takes precedence: a query with JobId 5 and PlaformConnectionId 3 runs the
                // job query and ignores the platform connection. A JobId of 0 counts the same as
                // no job.
                if (queryIn.JobId != null && queryIn.JobId != 0)
                    return repository.GetFilteredDiscoveredResources(queryIn, queryIn.JobId.Value, queryIn.Start ?? 0, queryIn.Length ?? 100);
                else if (queryIn.PlaformConnectionId != null && queryIn.PlaformConnectionId != 0)
                    return repository.GetFilteredPlatformDiscoveredResources(queryIn, queryIn.PlaformConnectionId.Value, queryIn.JobId ?? 0, queryIn.Start ?? 0, queryIn.Length ?? 100);
                else
                    return repository.GetAllFilteredDiscoveredResources(queryIn, queryIn.Start ?? 0, queryIn.Length ?? 100);
            }
        }

        /// <summary>
        /// Shares the route name Latest with the POST action above; the HTTP verb selects between
        /// them.
        /// </summary>
        [HttpGet]
        [ActionName("Latest")]
        public List<DiscoveredResourceOut> GetDiscoveredResourcesLatest(long? lessThanOrEqualId = null, int take = 100)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                return repository.GetDiscoveredResourcesLatest(lessThanOrEqualId, take)
                    .ToList();
            }
        }

        [HttpGet]
        [ActionName("Get")]
        public DiscoveredResourceOut GetDiscoveredResource(long discoveredResourceId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                var discoveredResource = repository.GetDiscoveredResource(discoveredResourceId);
                // An id with no stored record yields null; otherwise the entity is wrapped in the
                // outgoing contract type.
                if (discoveredResource == null)
                    return null;

                return new DiscoveredResourceOut(discoveredResource);
            }
        }

        [HttpGet]
        [ActionName("ResourceData")]
        public string GetDiscoveredResourceData(long discoveredResourceId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            using (var repository = RepositoryFactory.Create())
            {
                // Both the record and its raw data are read before the null check. A null result
                // is returned when either is absent, because the record's ResourceType is needed
                // to decode the data.
                var discoveredResource = repository.GetDiscoveredResource(discoveredResourceId);
                var discovered = repository.GetDiscoveredResourceData(discoveredResourceId);

                if (discoveredResource == null || discovered == null)
                    return null;
                return DeserializeDiscovery(discoveredResource.ResourceType, discovered);
            }
        }

        [HttpDelete]
        [ActionName("Delete")]
        public void DeleteDiscoveredResource(long discoveredResourceId)
        {
            // An invalid database setting makes the delete a silent no-op, and the client gets no
            // indication that nothing was removed.
            if (!RepositoryFactory.ValidateDbSetting())
                return;

            using (var repository = RepositoryFactory.Create())
            {
                repository.DeleteDiscoveredResource(discoveredResourceId);
            }
        }

        /// <summary>
        /// The stored bytes are compressed. For IISWebsite and SqlDatabase they are decompressed
        /// and deserialized from JSON. Each connection string is replaced by its sanitized form,
        /// and the object is serialized again. Any other type is only decompressed to text.
        /// </summary>
        static string DeserializeDiscovery(ResourceConfigType type, byte[] data)
        {
            switch (type)
            {
                case ResourceConfigType.IISWebsite:
                    {
                        var website = data.DeserializeJsonCompressed<CompatCheckAndMigrate.DataContracts.IISWebsite>();
                        // Every database attached to the website gets its connection string
                        // replaced before the website is serialized back.
                        foreach (var websiteDatabase in website.Databases)
                        {
                            websiteDatabase.ConnectionString = websiteDatabase.GetSanatizedConnString();
                        }

                        return website.JsonSerialize();
                    }
                case ResourceConfigType.SqlDatabase:
                    {
                        var db = data.DeserializeJsonCompressed<CompatCheckAndMigrate.DataContracts.Database>();
                        // Sanitizes the single connection string on the database record before it
                        // is returned as JSON.
                        db.ConnectionString = db.GetSanatizedConnString();

                        return db.JsonSerialize();
                    }
                default:
                    // For types without a case above, the decompressed content is returned as
                    // stored, with no connection-string sanitizing.
                    return data.Decompress();
            }
        }
    }
}
