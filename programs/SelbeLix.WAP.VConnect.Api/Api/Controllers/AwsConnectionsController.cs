/*
 * Exposes AWS platform connections and their custom commands through Web API actions. Add and
 * update calls go through a new VConnectConnectionsService built from the inherited
 * RepositoryFactory. Deletes and command lookups open a data context directly and dispose it when
 * the call ends. GetCustomCommands output is cached on the server for 300 seconds, so every action
 * that changes custom commands clears that cache. Update also clears the same action's cache under
 * ConnectionsController.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.DataContracts.Aws;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using WebAPI.OutputCache;

namespace SelbeLix.Api.Controllers
{
    public class AwsConnectionsController : VConnectCommonController
    {
        private VConnectConnectionsService GetConnectionsService()
        {
            // A new service is built on every call, so no service state carries over between
            // requests.
            return new VConnectConnectionsService(RepositoryFactory, true);
        }

        [HttpGet]
        public List<AwsConnectionOut> Get()
        {
            // If the stored DB setting fails validation, the caller gets null rather than an empty
            // list.
            if (!this.RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            return this.GetConnectionsService().GetAwsConnections();
        }

        [HttpPost]
        public async Task Add(AwsConnectionIn connection)
        {
            // Only Add forces the type to Aws. Update keeps whatever ConnectionType the caller
            // sent.
            connection.ConnectionType = ConnectionTypeEnum.Aws;
            // The flag is false here and true in Update, which is the only difference between the
            // two calls.
            await this.GetConnectionsService().AddOrUpdatePlatformConnection(connection, false);
        }

        [HttpPut]
        [InvalidateCacheOutput("GetCustomCommands", typeof(ConnectionsController))]
        public async Task Update(AwsConnectionIn c)
        {
            await this.GetConnectionsService().AddOrUpdatePlatformConnection(c, true);
        }

        [HttpPost]
        public void Sync([FromBody] int connectionId)
        {
        }

        [HttpPost]
        public void Delete([FromBody] int connectionId)
        {
            // The using block disposes the context after the delete, even if the delete throws.
            using (VConnectDataContext context = this.GetDataContext())
            {
                context.DeletePlatformConnection(connectionId);
            }
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public List<ResourceCommandOut> GetCustomCommands(int connectionId)
        {
            using (var context = this.GetDataContext())
            {
                // ToList runs the query while the context is still open. Deferred enumeration
                // after the using block would touch a disposed context.
                return context.GetCustomCommandsForConnection(connectionId)
                    .Select(VirtualMachineInfoMapper.MapResourceCommandFromDb).ToList();
            }
        }

        
        /// <summary>
        /// Clearing the cache means the next GetCustomCommands call reads fresh rows instead of the
        /// copy cached for up to 300 seconds.
        /// </summary>
        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPost]
        public void AddCustomCommand(ResourceCommandInput input)
        {
            this.GetConnectionsService().AddOrUpdateCustomCommand(input, false);
        }

        [HttpPut]
        [InvalidateCacheOutput("GetCustomCommands")]
        public void UpdateCustomCommand(ResourceCommandInput input)
        {
            this.GetConnectionsService().AddOrUpdateCustomCommand(input, true);
        }

        [InvalidateCacheOutput("GetCustomCommands")]
        [HttpPost]
        public void DeleteCustomCommand(List<int> commandIds)
        {
            using (var context = this.GetDataContext())
            {
                context.DeleteCustomCommand(commandIds);
            }
        }
    }
}
