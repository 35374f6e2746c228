/*
 * Web API endpoints for listing, adding, updating and deleting custom platform connections; list,
 * add and update each go through a fresh VConnectConnectionsService built on the inherited
 * RepositoryFactory, while delete works directly on a data context from the base controller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;

using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.CustomConnection;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.Api.Controllers
{
    /// <summary>
    /// Controller for the Custom Connections
    /// </summary>
    public class CustomConnectionsController : VConnectCommonController
    {
        public CustomConnectionsController()
            : base()
        {
        }

        /// <summary>
        /// Builds a new service on each call, so no service state carries over between requests or
        /// actions.
        /// </summary>
        private VConnectConnectionsService vs()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        /// <summary>
        /// Get list of all connections
        /// </summary>
        [HttpGet]
        public List<CustomConnectionOut> Get()
        {
            // When the database setting check fails, the action returns null rather than an empty
            // list, so clients must handle a null body.
            if (!RepositoryFactory.ValidateDbSetting())
                return null;
            return vs().GetCustomConnections();
        }

        /// <summary>
        /// Add a custom connection
        /// </summary>
        [HttpPost]
        public async Task Add(CustomConnectionIn connection)
        {
            // The type and the service-request flag are forced here regardless of what the client
            // sent; Update sets neither, so it keeps the client's values.
            connection.ConnectionType = ConnectionTypeEnum.Custom;

            connection.IsEnabledForServiceRequests = true;

            await vs().AddOrUpdatePlatformConnection(connection, false);
        }

        /// <summary>
        /// Update the connection
        /// </summary>
        [HttpPut]
        public async Task Update(CustomConnectionIn c)
        {
            await vs().AddOrUpdatePlatformConnection(c, true);
        }

        [HttpPost]
        public void Delete([FromBody] int connectionId)
        {
            using (VConnectDataContext vConnectDataContext = GetDataContext())
            {
                vConnectDataContext.DeletePlatformConnection(connectionId);
            }
        }
    }
}
