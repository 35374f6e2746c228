/*
 * Exposes admin Web API endpoints for SPF VM cloud connections. It lists, adds, updates and
 * deletes stored connections, browses stamps, networks and VM templates, and manages the custom
 * commands tied to a connection. Most read endpoints load a stored platform connection by id
 * through a data context and wrap it in SpfVmCloudConnection. They then pass it to
 * SpfClientFactory to get a client that queries the remote side. Writes go through a fresh
 * VConnectConnectionsService built from RepositoryFactory, and several endpoints return fixed data
 * when Utils.IsDemoMode is set. The custom-command list is output-cached, so the endpoints that
 * add, update or delete commands invalidate that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using WebAPI.OutputCache;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;

namespace SelbeLix.WAP.VConnect.Api.Controllers.Admin
{
    /// <summary>
    /// The spf system center connections controller.
    /// </summary>
    public class SpfVmCloudConnectionsController : VConnectCommonController
    {

        /// <summary>
        /// Builds a new service over the shared RepositoryFactory on every call, so no service
        /// instance is kept between requests.
        /// </summary>
        VConnectConnectionsService VConnectConnectionService()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        #region Network APIs

        /// <summary>
        /// List the networks configured for the vmcloud
        /// </summary>
        /// <returns>The list of networks.</returns>
        /// <param name="connectionId">Connection identifier.</param>
        [HttpGet, ActionName("SpfVmCloudConnectionNetworks")]
        public List<SpfNetworkModel> GetSpfVmCloudConnectionNetworks(int connectionId)
        {
            // The connection is read and the remote query is made while the data context is still
            // open; the context is disposed only after the networks come back.
            using (VConnectDataContext vconnectDataContext = GetDataContext())
            {
                var connection = new SpfVmCloudConnection(vconnectDataContext.GetPlatformConnection(connectionId));

                // Resolves to the private overload taking a connection, so this calls the SPF
                // client, not VConnectConnectionsService; stamp and cloud ids both come from the
                // stored connection.
                return VConnectConnectionService(connection).GetPlanNetworks(connection.StampId(), connection.CloudId());
            }
        }

        /// <summary>
        /// Gets the logical networks.
        /// </summary>
        /// <returns>The logical networks.</returns>
        /// <param name="subscriptionId">Subscription identifier.</param>
        /// <param name="connectionId">Connection identifier.</param>
        [HttpGet, ActionName("GetSpfLogicalNetworks")]
        public List<SpfNetworkModel> GetSpfLogicalNetworks(string subscriptionId, int connectionId)
        {
            using (VConnectDataContext vconnectDataContext = GetDataContext())
            {
                var connection = new SpfVmCloudConnection(vconnectDataContext.GetPlatformConnection(connectionId));

                // Same lookup as the plan networks above, but asks the client for the logical
                // networks of the connection's stamp and cloud.
                return SpfClientFactory.GetSpfClient(connection).GetLogicalNetworks(connection.StampId(), connection.CloudId());
            }
        }


        /// <summary>
        /// Returns the network configuration stored with the connection: the record is converted to
        /// SpfVmCloudConnectionOut and its Networks list is returned, with no call to the SPF
        /// client.
        /// </summary>
        [ActionName("GetConfiguredSpfVmCloudNetworks")]
        [HttpGet]
        public List<SpfNetworkInfo> GetConfiguredSpfVmCloudNetworks(int connectionId)
        {
            using (VConnectDataContext context = GetDataContext())
            {
                var conn = new SpfVmCloudConnection(context.GetPlatformConnection(connectionId));

                var connection = new SpfVmCloudConnectionOut(conn);
                return connection.Networks;
            }
        }

        /// <summary>
        /// Configures the SC networks.
        /// </summary>
        /// <param name="input">Input.</param>
        [InvalidateCacheOutput("GetCustomCommands")]
        [InvalidateCacheOutput("GetConnectionNetworks", typeof(TenantController))]
        [HttpPut]
        public string ConfigureSpfVmCloudNetworks(ConnectionSpfNetworksIn input)
        {
            // Saving network settings invalidates the cached custom commands here and the
            // GetConnectionNetworks output of TenantController, so both are rebuilt on the next
            // request.
            return VConnectConnectionService().ConfigureNetworks(input);
        }

        #endregion
        #region VM Template APIs

        /// <summary>
        /// Gets the SC VM templates.
        /// </summary>
        /// <returns>The SC VM templates.</returns>
        /// <param name="connectionId">Connection identifier.</param>
        [ActionName("SpfVmCloudVmTemplates"), HttpGet]
        public List<SpfVmCloudVmTemplate> GetSpfVmCloudVmTemplates(int connectionId)
        {
            // In demo mode one hard-coded template with 1 processor and 2048 MB is returned
            // without touching the database.
            if (Utils.IsDemoMode)
            {
                return new List<SpfVmCloudVmTemplate>()
                {
                new SpfVmCloudVmTemplate()
                {

                    Name = "[redacted]",
                    OsType = "[redacted]",
                    ProcessorsCount = 1,
                    MemoryMb = 2048
                }
                };
            }
            using (VConnectDataContext vconnectDataContext = GetDataContext())
            {
                var connection = new SpfVmCloudConnection(vconnectDataContext.GetPlatformConnection(connectionId));
                // Guid.Parse throws if VmmStampId or VmmCloudId is null or not a valid GUID, so a
                // connection missing either id fails here before any client call.
                return VConnectConnectionService(connection).GetVmTemplates(Guid.Parse(connection.VmmStampId), Guid.Parse(connection.VmmCloudId));
            }
        }

        /// <summary>
        /// Shares its name with the service factory above but returns the SPF client for the given
        /// connection; overload resolution picks it whenever a connection is passed.
        /// </summary>
        private static ICASpfClient VConnectConnectionService(SpfVmCloudConnection c)
        {
            return SpfClientFactory.GetSpfClient(c);
        }
        #endregion

        /// <summary>
        /// Gets the list of SpfVmCloudConnections for the find query 
        /// </summary>
        /// <returns>The get.</returns>
        [HttpGet]
        public List<SpfVmCloudConnectionOut> Get()
        {
            // When the database setting check fails, the action returns null instead of an error,
            // so callers must handle a null list.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }
            return VConnectConnectionService().GetSpfVmCloudConnections();
        }


        /// <summary>
        /// Takes a full connection from the POST body instead of an id, so stamps can be listed for
        /// a connection that need not be stored.
        /// </summary>
        [ActionName("SpfVmCloudStamps"), HttpPost]
        public List<SpfVmCloudStamp> GetSpfVmCloudStamps(SpfVmCloudConnection connection)
        {
            // Demo mode returns a single stamp with an empty VmmClouds list.
            if (Utils.IsDemoMode)
            {
                return new List<SpfVmCloudStamp>(new[]
                {
                    new SpfVmCloudStamp
                    {
                        StampName = "[redacted]",
                        StampId = "[redacted]",
                        VmmClouds = new List<SpfVmCloudVmmCloud>()
                    }
                });
            }

            return SpfClientFactory.GetSpfClient(connection).GetSpfVmCloudStamps();
        }

        [HttpGet, ActionName("SpfVmCloudStamps")]
        public List<SpfVmCloudStamp> GetSpfVmCloudStampsByConnectionId(int connectionId)
        {
            if (Utils.IsDemoMode)
            {
                return new List<SpfVmCloudStamp>(new[]
                {
                    new SpfVmCloudStamp
                    {
                        StampName = "[redacted]",
                        StampId = "[redacted]",
                        VmmClouds = new List<SpfVmCloudVmmCloud>()
                    }
                });
            }

            // Unlike the network endpoints, the connection data is copied out and the data context
            // is disposed before the remote stamp query runs.
            SpfVmCloudConnection c;
            using (var context = GetDataContext())
            {
                c = new SpfVmCloudConnection(context.GetPlatformConnectionData(connectionId));
            }

            return SpfClientFactory.GetSpfClient(c).GetSpfVmCloudStamps();
        }

        /// <summary>
        /// Add the specified SpfVmCloudConnection to the db.
        /// </summary>
        /// <returns>The task.</returns>
        /// <param name="connection">Connection.</param>
        [HttpPost]
        public async Task Add(SpfVmCloudConnection connection)
        {
            // Builds a ParamDef keyed by scoperangeforschedtasksetup with value "0" for
            // AddOrUpdatePlatformConnection. ConnectionType is then forced to SpfVmCloud whatever
            // the client sent; with a null body the as-cast gives null and that assignment throws.
            var param = new ParamDef(SelbeLix.WAP.VConnect.Api.Service.VConnectConnectionsService.scoperangeforschedtasksetup, "0");
            (connection as PlatformConnectionImplBase).ConnectionType = ConnectionTypeEnum.SpfVmCloud;
            // false selects the add path of AddOrUpdatePlatformConnection.
            await VConnectConnectionService().AddOrUpdatePlatformConnection(connection, false, param);
        }

        /// <summary>
        /// This invalidates the cached GetCustomCommands output of ConnectionsController, not of
        /// this controller.
        /// </summary>
        [HttpPut, InvalidateCacheOutput("GetCustomCommands", typeof(SelbeLix.Api.Controllers.ConnectionsController))]
        public async Task Update(SpfVmCloudConnection c)
        {
            var param = new ParamDef(SelbeLix.WAP.VConnect.Api.Service.VConnectConnectionsService.scoperangeforschedtasksetup, "0");
            // true selects the update path with the same ParamDef pair as Add; ConnectionType is
            // not reset, so the value in the body is passed on as sent.
            await VConnectConnectionService().AddOrUpdatePlatformConnection(c, true, param);
        }

        /// <summary>
        /// Syncs the connection
        /// </summary>
        /// <param name="connection">Connection.</param>
        [HttpPost]
        public void Sync(SpfVmCloudConnection connection)
        {
            Action sync = () =>
                {
                };

            sync.BeginInvoke(null, null);
        }

        /// <summary>
        /// Deletes the SpfVmCloudConnection 
        /// </summary>
        /// <param name="connectionId">Connection identifier.</param>
        [HttpPost]
        public void Delete([FromBody] int connectionId)
        {
            // The connection id is read from the request body as a bare integer.
            using (VConnectDataContext context = GetDataContext())
            {
                context.DeletePlatformConnection(connectionId);
            }
        }

        /// <summary>
        /// Gets the custom commands of the connection 
        /// </summary>
        /// <returns>The custom commands.</returns>
        /// <param name="connectionId">Connection identifier.</param>
        [HttpGet, CacheOutput(ServerTimeSpan = 300)]
        public List<ResourceCommandOut> GetCustomCommands(int connectionId)
        {
            // Output is cached on the server for 300 seconds (5 minutes), so the custom-command
            // writes below carry InvalidateCacheOutput to keep readers from seeing a stale list.
            using (VConnectDataContext dataContext = GetDataContext())
            {
                // ToList forces each row through MapResourceCommandFromDb before the data context
                // is disposed; a lazy Select returned from inside the using could be enumerated
                // after the context closes.
                return dataContext.GetCustomCommandsForConnection(connectionId).Select(VirtualMachineInfoMapper.MapResourceCommandFromDb).ToList();
            }
        }

        /// <summary>
        /// Adds a custom command 
        /// </summary>
        /// <param name="input">ResourceCommandInput.</param>
        [HttpPost, InvalidateCacheOutput("GetCustomCommands")]
        public void AddCustomCommand(ResourceCommandInput input)
        {
            // false adds a new command; the shared AddOrUpdateCustomCommand handles both adding
            // and updating.
            VConnectConnectionService().AddOrUpdateCustomCommand(input, false);
        }

        /// <summary>
        /// Updates an existing custom command 
        /// </summary>
        /// <param name="input">ResourceCommandInput.</param>
        [HttpPut, InvalidateCacheOutput("GetCustomCommands")]
        public void UpdateCustomCommand(ResourceCommandInput input)
        {
            // true updates an existing command instead of adding one.
            VConnectConnectionService().AddOrUpdateCustomCommand(input, true);
        }

        /// <summary>
        /// Deletes a  custom command 
        /// </summary>
        /// <param name="commandIds">CommandIds.</param>
        [HttpPost, InvalidateCacheOutput("GetCustomCommands")]
        public void DeleteCustomCommand(List<int> commandIds)
        {
            using (VConnectDataContext dataContext = GetDataContext())
            {
                // All ids in the list are passed to the data context in one call.
                dataContext.DeleteCustomCommand(commandIds);
            }
        }
    }
}
