/*
 * Web API actions for listing, adding, updating and deleting Veeam backup connections, and for
 * listing the Veeam backup repositories reachable through a connection. Every call builds its own
 * VConnectConnectionsService over the inherited RepositoryFactory. The two read actions check the
 * database setting first and return null when it fails, while Delete works directly on a data
 * context.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Common;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Api.ParamsHelper;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;

namespace SelbeLix.Api.Controllers
{
    public class VeeamConnectionsController : VConnectCommonController
    {
        public VeeamConnectionsController()
        {
        }

        /// <summary>
        /// A new service per call means no service state is shared between requests.
        /// </summary>
        private VConnectConnectionsService VConnectConnectionsService()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        /// <summary>
        /// Get veeam connection list
        /// </summary>
        /// <returns>Veeam connection list</returns>
        [HttpGet]
        public List<VeeamBackupConnectionOut> Get()
        {
            // When the database setting is invalid, the caller gets null rather than an error
            // response.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            var connections = VConnectConnectionsService().GetVeeamConnections();
            return connections;
        }

        /// <summary>
        /// Adds a new VeeamBackupConnectionIn server connection
        /// </summary>
        /// <param name="connection">The new connection</param>
        [HttpPost]
        public async Task Add(VeeamBackupConnectionIn connection)
        {
            // Add forces the type to Veeam whatever the client sent; Update below leaves
            // ConnectionType as received.
            connection.ConnectionType = ConnectionTypeEnum.Veeam;
            // false picks the add path of AddOrUpdatePlatformConnection, and Update passes true.
            await VConnectConnectionsService().AddOrUpdatePlatformConnection(connection, false);
        }

        /// <summary>
        /// Update a existing veeam connection
        /// </summary>
        /// <param name="connection">connection information</param>
        [HttpPut]
        public async Task Update(VeeamBackupConnectionIn connection)
        {
            await VConnectConnectionsService().AddOrUpdatePlatformConnection(connection, true);
        }

        /// <summary>
        /// Delete a backup connection
        /// </summary>
        /// <param name="connectionId">connection Id</param>
        [HttpPost]
        public void Delete([FromBody] int connectionId)
        {
            // The using block disposes the context once the delete returns or throws; this action
            // deletes through DeleteBackupConnection, while the Windows Server controller uses
            // DeletePlatformConnection.
            using (var db = GetDataContext())
            {
                db.DeleteBackupConnection(connectionId);
            }
        }

        /// <summary>
        /// POST because the lookup takes the full connection object from the request body rather
        /// than a stored connection id.
        /// </summary>
        [HttpPost]
        public List<VeeamBackupRepository> GetVeeamBackupRepositories(VeeamBackupConnectionIn connection)
        {
            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            // RepositoryFactory.Create() gives a fresh repository to a new
            // VeeamBackupSchedulesService for this single lookup.
            var repositories = new VeeamBackupSchedulesService().GetVeeamBackupRepositories(RepositoryFactory.Create(), connection);
            return repositories;
        }
    }
}
