/*
 * Web API actions for listing, adding, updating and deleting Windows Server platform connections,
 * each going through a new VConnectConnectionsService or, for Delete, a data context. Get's output
 * is cached on the server for 300 seconds, and Add, Update and Delete each clear that cached
 * output, so the next listing reflects the change.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.Api.ParamsHelper;
using SelbeLix.WAP.VConnect.Api.Common;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using WebAPI.OutputCache;
using SelbeLix.WAP.VConnect.Api.DataContext;
using System.Threading.Tasks;

namespace SelbeLix.Api.Controllers
{
    public class WindowsServerConnectionsController : VConnectCommonController
    {
        public WindowsServerConnectionsController()
        {
        }

        private VConnectConnectionsService VConnectConnectionsService()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        /// <summary>
        /// For up to 300 seconds, repeated Gets are answered from the server cache without calling
        /// the service, so changes made other than through this controller's write actions stay
        /// hidden until the entry expires.
        /// </summary>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpGet]
        public List<WindowsServerConnectionOut> Get()
        {
            // When the database setting is invalid, the caller gets null instead of an error
            // response.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var connections = VConnectConnectionsService().GetWindowsServerConnections();
            return connections;
        }

        /// <summary>
        /// Adds a new windows server connection
        /// </summary>
        /// <param name="connection">The new connection</param>
        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public async Task Add(WindowsServerConnection connection)
        {
            // false picks the add path; once the action succeeds, the invalidation attribute drops
            // the cached Get result so the new connection appears on the next listing.
            await VConnectConnectionsService().AddOrUpdatePlatformConnection(connection, false);
        }

        /// <summary>
        /// Update a existing windows server
        /// </summary>
        /// <param name="connection">connection information</param>
        [HttpPut]
        [InvalidateCacheOutput("Get")]
        public async Task Update(WindowsServerConnection connection)
        {
            // true picks the update path; unlike the Veeam controller's Add, nothing here sets
            // ConnectionType.
            await VConnectConnectionsService().AddOrUpdatePlatformConnection(connection, true);
        }

        /// <summary>
        /// Delete a connection
        /// </summary>
        /// <param name="connectionId">connection Id</param>
        [HttpPost]
        [InvalidateCacheOutput("Get")]
        public void Delete([FromBody] int connectionId)
        {
            using (var db = GetDataContext())
            {
                // The context is disposed when the using block ends, even if
                // DeletePlatformConnection throws.
                db.DeletePlatformConnection(connectionId);
            }
        }
    }
}
