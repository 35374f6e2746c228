/*
 * Returns data store summaries for one connection, read from data cached by the status updater
 * task, with each response held for 60 seconds by server output caching.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.Common;
using SimpleClient;
using WebAPI.OutputCache;

namespace SelbeLix.Api.Controllers
{
    public class DataStoresController : ApiController
    {
        public DataStoresController()
        {
        }

        [HttpGet, CacheOutput(ServerTimeSpan = 60)]
        public List<DataStoreSummaryInfo> Get(int connectionId, [FromUri]Microsoft.WindowsAzure.Management.Models.Query gridOptions = null)
        {
            // Demo mode returns an empty list without touching the cache.
            if (Utils.IsDemoMode)
            {
                return new List<DataStoreSummaryInfo>();
            }

            // Grid options go to the cache lookup first, and the connection filter applies to
            // whatever it returns.
            return DatastoreStatusUpdaterScheduledTask.GetCachedData(gridOptions)
                .Where(ds => ds.ConnectionId == connectionId).ToList();

        }
    }
}
