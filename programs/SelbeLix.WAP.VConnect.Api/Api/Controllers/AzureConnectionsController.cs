/*
 * Exposes Web API actions for Azure platform connections: listing, importing, adding, updating and
 * deleting them, managing their custom resource commands, and reading or configuring their
 * networks. Writes and the connection list go through a new VConnectConnectionsService built from
 * the shared RepositoryFactory. Deletes and simple reads open a VConnectDataContext directly and
 * dispose it before the action returns. GetCustomCommands output is cached on the server for 300
 * seconds, and the custom-command write actions clear that cache.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using Microsoft.Azure;
using Microsoft.Azure.Management.Network.Models;
using WebAPI.OutputCache;
namespace SelbeLix.Api.Controllers
{    
    public class AzureConnectionsController : VConnectCommonController
    {
        public AzureConnectionsController()
        {
        }

        /// <summary>
        /// A new service is built on every call, so requests share no service state; the second
        /// argument is always true in this controller.
        /// </summary>
        private VConnectConnectionsService CreateVConnectConnectionService()
        {
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        /// <summary>
        ///  Get All Azure Connections
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<AzureConnectionOut> Get()
        {
            // When the database settings fail validation the action returns null rather than an
            // empty list, so callers must handle a null body.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            VConnectConnectionsService connSvc = CreateVConnectConnectionService();
            return connSvc.GetAzureSubscriptionConnections();
        }

        /// <summary>
        ///  Import Azure Subscriptions
        /// </summary>
        /// <param name="connections">Connections</param>
        /// <returns></returns>
        [HttpPost]
        public void ImportAzureSubscriptions(List<AzureConnection> connections)
        {
            VConnectConnectionsService connSvc = CreateVConnectConnectionService();
            // The whole list goes to the service in one call, and, unlike Add, no connection type
            // is set here.
            connSvc.AddPlatformConnections(connections);
        }

        /// <summary>
        ///  Add Azure Connection
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task Add(AzureConnection connection)
        {
            // Marks the request for synchronous processing under the ProcessingType key.
            ParamDef p = new ParamDef(VConnectReqProcessingKeys.ProcessingType, RequestProcessType.Sync);
            // Forced to Azure before saving, whatever type the client sent.
            connection.ConnectionType = ConnectionTypeEnum.Azure;
            // false selects the add path of the shared add-or-update method.
            await CreateVConnectConnectionService().AddOrUpdatePlatformConnection(connection, false, p);

        }

        /// <summary>
        ///  Update Azure Connection
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>  
        [InvalidateCacheOutput("GetCustomCommands", typeof(ConnectionsController))]
        [HttpPut]
        public async Task Update(AzureConnection c)
        {
            ParamDef p = new ParamDef(VConnectReqProcessingKeys.ProcessingType, RequestProcessType.Sync);
            // true selects the update path; the connection type is left as the client sent it.
            await CreateVConnectConnectionService().AddOrUpdatePlatformConnection(c, true, p);
        }

        /// <summary>
        ///   Sync Azure Subscription Connection
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        [HttpPost]
        public void Sync(AzureConnection c)
        {
            Action doScan = () =>
            {

            };
            doScan.BeginInvoke(null, null);
        }

        /// <summary>
        ///  Delete Connectin
        /// </summary>
        /// <param name="connectionId">Connection Id</param>
        [HttpPost]
        public void Delete([FromBody]int connectionId)
        {
            // The context is disposed as soon as the delete call returns.
            using (VConnectDataContext db = GetDataContext())
            {
                db.DeletePlatformConnection(connectionId);
            }
        }
        /// <summary>
        /// GetCustomCommands
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        [CacheOutput(ServerTimeSpan = 300)]
        [HttpGet]
        public List<ResourceCommandOut> GetCustomCommands(int connectionId)
        {
            // Mapping and ToList run inside the using block, so the query is fully enumerated
            // before the context is disposed.
            using (VConnectDataContext db = GetDataContext())
            {
                var cmds = db.GetCustomCommandsForConnection(connectionId);
                return cmds.Select(VirtualMachineInfoMapper.MapResourceCommandFromDb).ToList();
            }
        }

        /// <summary>
        /// AddCustomCommand
        /// </summary>
        /// <param name="input"></param>
        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPost]
        public void AddCustomCommand(ResourceCommandInput input)
        {
            // false adds here and true updates in UpdateCustomCommand; both clear the cached
            // GetCustomCommands output so the 300-second cache does not keep serving the old list.
            CreateVConnectConnectionService().AddOrUpdateCustomCommand(input, false);
        }

        /// <summary>
        /// UpdateCustomCommand
        /// </summary>
        /// <param name="input"></param>
        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPut]
        public void UpdateCustomCommand(ResourceCommandInput input)
        {
            CreateVConnectConnectionService().AddOrUpdateCustomCommand(input, true);
        }

        /// <summary>
        /// DeleteCustomCommand
        /// </summary>
        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPost]
        public void DeleteCustomCommand(List<int> commandIds)
        {
            using (VConnectDataContext db = GetDataContext())
            {
                db.DeleteCustomCommand(commandIds);
            }
        }

        /// <summary>
        ///  Get Azure  Connection Networks
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>  
        [ActionName("AzureConnectionNetworks")]
        [HttpGet]
        public List<AzureNetworkInfo> GetAzureConnectionNetworks(int connectionId)
        {
            // Starts empty and is returned as is when every network is skipped.
            List<AzureNetworkInfo> azNetworks = new List<AzureNetworkInfo>();
            using (VConnectDataContext db = GetDataContext())
            {
                try
                {
                    string customNetVal = string.Empty;
                    // The stored connection supplies the application id, password, subscription
                    // and tenant used to build the ARM client.
                    AzureConnection azConn = new AzureConnection(db.GetPlatformConnection(connectionId));
                    var armClient =   new ArmHelper(azConn.AADApplicationId, azConn.AADApplicationPassword, azConn.SubscriptionGuid,azConn.AADSubscriptionTenantId);
                    // Task.Run with .Result blocks the request thread until the list arrives; a
                    // failed call surfaces as an exception caught below.
                    var virtualNetList = Task.Run(() => armClient.GetNetworks()).Result;
                    
                    foreach (VirtualNetwork virtualNet in virtualNetList)
                    {
                        // Networks tagged isStatic with exactly "true" are left out; any other
                        // value, or no tag, keeps the network.
                        if (virtualNet.Tags != null && virtualNet.Tags.TryGetValue("isStatic", out customNetVal) && customNetVal == "true")
                            continue;
                        // Networks without subnets are skipped, because the entry below reads the
                        // first subnet.
                        if (virtualNet.Subnets == null || virtualNet.Subnets.Count == 0)
                            continue;
                        AzureNetworkInfo netWorkInfo = new AzureNetworkInfo()
                        {
                            Name = virtualNet.Name ,
                            AddressSpace = virtualNet.AddressSpace.AddressPrefixes[0].ToString(),
                            Subnets = virtualNet.Subnets[0].AddressPrefix.ToString(),
                            SubnetName = virtualNet.Subnets[0].Name,
                            Location = virtualNet.Location,
                            Type = virtualNet.Type,
                        };
                        azNetworks.Add(netWorkInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including reading the stored connection, is passed to
                    // SelbeLixOpError.Throw with the action name and the original message.
                    SelbeLixOpError.Throw("GetAzureConnectionNetworks", ex.Message);
                }
            }
            return azNetworks;
        }

        /// <summary>
        ///  Get Azure Configured Networks
        /// </summary>
        /// <param name="connectionId">Connection Id</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetConfiguredAzureConnectionsNetworks")]
        public List<AzureNetworkInfo> GetConfiguredAzureConnectionsNetworks(int connectionId)
        {
            using (VConnectDataContext db = GetDataContext())
            {
                // Reads the networks already saved on the stored connection without contacting
                // Azure, unlike GetAzureConnectionNetworks.
                AzureConnectionOut conn = new AzureConnectionOut(db.GetPlatformConnection(connectionId));
                return conn.Networks; 
            }
        }

        /// <summary>
        /// Configure Azure Connection Networks
        /// </summary> 
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPut]
        [ActionName("ConfigureAzureConnectionNetworks")]
        public string ConfigureAzureConnectionNetworks(AzureNetworksInfo input)
        {
            // The service's string result is returned unchanged.
            return CreateVConnectConnectionService().ConfigureAzureConnectionNetworks(input);
        }
    }
}
