/*
 * Exposes Web API actions for OpenStack platform connections. They list, add, update and delete
 * stored connections. They query a live OpenStack endpoint for images, availability zones and
 * networks. They also manage custom commands for each connection. Work on stored data goes through
 * either a connections service created per call over the controller's repository factory, or a
 * data context opened in a using block and disposed when the action returns. Live queries build an
 * OpenStack client from connection details sent by the caller or from a stored connection record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using WebAPI.OutputCache;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.Api.DataContext;

namespace SelbeLix.Api.Controllers
{
    public class OpenStackConnectionsController : VConnectCommonController
    {

        #region GETTERS
         public OpenStackConnectionsController() : base() { }

        /// <summary>
        /// Creates a fresh service on each call, so no service instance is shared between actions.
        /// </summary>
        private VConnectConnectionsService GetConnectionsService()
        {
            return new VConnectConnectionsService(this.RepositoryFactory, true);
        }

        [HttpPost, ActionName("OpenStackVmTemplates")]
        public List<Image> GetOpenStackVmTemplates(OpenStackConnectionIn connection) {
            
            // Runs the async image query on a thread-pool task and blocks on Result, which keeps
            // the action synchronous. A failure in the query surfaces wrapped in an
            // AggregateException.
            var images = Task.Run(async () => await GetOpenStackImages(connection)).Result.Images;
            return images.ToList();
        }


        [HttpPost, ActionName("GetOpenStackAvailabilityZones")]
        public List<string> GetOpenStackAvailabilityZones(OpenStackConnectionIn connection) { 
            var availabilityInfo = Task.Run(async () => await GetOpenStackZones(connection)).Result.AvailabilityZoneInfo;
            // Keeps only zones whose state reports available and returns their names. For example,
            // zone A (available) and zone B (unavailable) yield just ["A"].
            return availabilityInfo.Where(az => az.ZoneState.IsAvailable == true).Select(az => az.ZoneName).ToList();
        }

        /// <summary>
        /// These helpers reach OpenStack with the caller-supplied details, so the connection need
        /// not be saved first.
        /// </summary>
        public async Task<OpenStackImageResponse> GetOpenStackImages(OpenStackConnectionIn connectionIn)
        {
            var osClient = new VConnectOpenStackClient(new OpenStackConnection(connectionIn));
            return await osClient.GetVmTemplates();
        }

        public async Task<OpenStackAvailabiityZones> GetOpenStackZones(OpenStackConnectionIn connectionIn)
        {
            var osClient = new VConnectOpenStackClient(new OpenStackConnection(connectionIn));
            return await osClient.GetZones();
        }

        [HttpGet]
        public List<OpenStackConnectionOut> Get()
        {
           
            // When the database setting fails validation, the action returns null instead of a
            // list.
            if (!this.RepositoryFactory.ValidateDbSetting())
                return null;

            return GetConnectionsService().GetOpenStackConnections();
            
        }


        [HttpPost]
        public async Task Add(OpenStackConnectionIn connection)
        {
            // Sets the type to OpenStack whatever the client sent, then takes the add path (false)
            // of the shared add-or-update method.
            connection.ConnectionType = ConnectionTypeEnum.OpenStack;
            await GetConnectionsService().AddOrUpdatePlatformConnection(connection, false);
        }

        /// <summary>
        /// Clears the cached GetCustomCommands output of ConnectionsController, not this
        /// controller's own cached entry.
        /// </summary>
        [InvalidateCacheOutput("GetCustomCommands", typeof(ConnectionsController))]
        [HttpPut]
        public async Task Update(OpenStackConnectionIn c)
        {
            await GetConnectionsService().AddOrUpdatePlatformConnection(c, true);
        }

        [HttpPost]
        public void Sync([FromBody] int connectionId)
        {
        }

        [HttpPost]
        public void Delete([FromBody]int connectionId)
        {
            // The context is disposed as soon as the delete call returns.
            using (VConnectDataContext dataContext = GetDataContext())
            {
                dataContext.DeletePlatformConnection(connectionId);
            }
        }

        // NETWORK RELATED

        // This API provides all the networks associated with the connection. This operation should happen
        // when the you need all the available networks in order for the user to be able to
        // select and configure the networks.
        [HttpGet, ActionName("OpenStackConnectionNetworks")]
        public async Task<List<OpenStackNetworkInfo>> GetOpenStackConnectionNetworks(int connectionId)
        {

            using (VConnectDataContext dataContext = GetDataContext())
            {
                // Loads the stored record, then asks the live endpoint for every network in the
                // connection's project, configured or not.
                var connectionData = dataContext.GetPlatformConnection(connectionId);
                var connection = new OpenStackConnection(connectionData);
                var client = new VConnectOpenStackClient(connection);

                return (await client.GetNetworks(connection.ProjectId)).ConnectionNetworks;
            }

        }

        // This API provides all configured networks of the connection.
        [HttpGet, ActionName("GetConfiguredOpenStackNetworks")]
        public async Task<List<OpenStackNetworkInfo>> GetConfiguredOpenStackNetworks(int connectionId)
        {

            using (VConnectDataContext dataContext = GetDataContext())
            {
                var connectionData = dataContext.GetPlatformConnection(connectionId);
                // Reads the networks already saved on the record without calling OpenStack. The
                // result therefore reflects the last saved configuration, not the live project.
                var connectionOut = new OpenStackConnectionOut(connectionData);
                return connectionOut.Networks;
            }

        }

        // This API is used to configure the networks for the connection. The input will contain all the networks that
        // the user has selected and this version of the connection details will be used to configure the selected networks.
        [HttpPut, ActionName("ConfigureOpenStackConnectionNetworks")]
        public string ConfigureOpenStackConnectionNetworks(OpenStackConnectionNetworks input)
        {

            // The input carries the full selected set, and the service's returned string is passed
            // back to the client unchanged.
            return GetConnectionsService().ConfigureOpenStackConnectionNetworks(input);

        }

        #endregion

        #region CUSTOM-COMMANDS

        /// <summary>
        /// Output is cached on the server for 300 seconds. The add, update and delete command
        /// actions below invalidate it so that changes appear without waiting.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)] // cache this for 5 mins
        public List<ResourceCommandOut> GetCustomCommands(int connectionId)
        {
            using (VConnectDataContext dataContext = GetDataContext())
            {
                // ToList materialises the mapped results inside the using block, before the
                // context is disposed.
                return dataContext.GetCustomCommandsForConnection(connectionId)
                    .Select(VirtualMachineInfoMapper.MapResourceCommandFromDb).ToList();
            }
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCustomCommands")]
        public void AddCustomCommand(ResourceCommandInput input)
        {
            GetConnectionsService().AddOrUpdateCustomCommand(input, false);
        }

        [HttpPut]
        [InvalidateCacheOutput("GetCustomCommands")]
        public void UpdateCustomCommand(ResourceCommandInput input)
        {
            GetConnectionsService().AddOrUpdateCustomCommand(input, true);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetCustomCommands")]
        public void DeleteCustomCommand(List<int> commandIds)
        {
            using (VConnectDataContext dataContext = GetDataContext())
            {
                // Passes the whole id list to the data context in one call.
                dataContext.DeleteCustomCommand(commandIds);
            }
        }
        #endregion
    }
}
