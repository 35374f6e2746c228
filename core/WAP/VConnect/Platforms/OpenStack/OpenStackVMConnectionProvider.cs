/*
 * Manages the VMs of one OpenStack connection. Deploy and delete build the OpenStack coded
 * templates that the base class queues. Reads and power actions build a VConnectOpenStackClient
 * scoped to the "ProjectId" custom property stored on the VM's config. Server status text is
 * mapped to the shared runtime states.
 */
using System;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Platforms.OpenStack.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack
{
    /// <summary>
    /// The OpenStack VM manager of one connection: creates and deletes VMs through the OpenStack
    /// coded templates, reads and powers them through the connection's OpenStack client.
    /// </summary>
    public class OpenStackVMConnectionProvider : PlatformVMConnectionProviderBase
    {
        /// <summary>
        /// Typed view of the connection data, passed to every client this provider creates.
        /// </summary>
        private readonly OpenStackConnection _connection;

        public OpenStackVMConnectionProvider(IConnectionData connectionData, IVConnectRepositoryFactory vConnectRepoFactory,
            IOperationsDBContextFactory operationsDBFactory, bool useCache)
            : base(connectionData, vConnectRepoFactory, operationsDBFactory, useCache)
        {
            _connection = new OpenStackConnection(connectionData);
        }

        protected override BaseOperationTemplate NewDeployTemplate(IVMConfigData v, string userName, string templates, bool isOperationsTemplateJson)
        {
            // Requires VMTemplateId to be set. The JSON variant differs only by the trailing true.
            return isOperationsTemplateJson
                ? new DeployOpenStackVmTemplate(v.VMName, v.VMTemplateId.Value, v.ConnectionId, v.Id, v.SubscriptionId, userName, templates, true)
                : new DeployOpenStackVmTemplate(v.VMName, v.VMTemplateId.Value, v.ConnectionId, v.Id, v.SubscriptionId, userName, templates);
        }

        protected override BaseOperationTemplate NewDeleteTemplate(IVMConfigData v, string userName, string templatesDir)
        {
            // A missing VMTemplateId becomes 0 here, unlike deploy.
            return new DeleteOpenStackVmTemplate(v.VMName, v.VMTemplateId ?? 0, v.ConnectionId, v.Id, v.SubscriptionId, userName, templatesDir);
        }

        /// <summary>The server in the VM's own project (stored on its config), or null when OpenStack has none by that id.</summary>
        public override async Task<VMInfoOut> GetVirtualMachineByVmUniqueId(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmUniqueId)
        {
            // If the config is missing, projectId is null and the client is still created with it.
            // The config is read in a repository disposed before any OpenStack call.
            string projectId;
            using (var vcRepo = VConnectRepoFactory.Create())
                projectId = vcRepo.GetVMConfig(subscriptionId, vmConfigId)?.GetCustomProperty("ProjectId");
            var client = new VConnectOpenStackClient(_connection, projectId);
            var servers = await client.GetServers(vmUniqueId);
            // The servers are filtered by the unique id and then matched exactly by Id. A null
            // response or list gives null.
            var server = servers?.ServersList?.Find(s => s.Id == vmUniqueId);
            if (server == null)
                return null;
            // Built only from the server: the name fills both VMName and Name, the raw status is
            // kept in GuestGuestState, and the time stamp is the read time in UTC.
            return new VMInfoOut
            {
                VMConfigDataId = vmConfigId,
                SubscriptionId = subscriptionId,
                ConnectionId = _connection.ConnectionId,
                ConnectionType = _connection.ConnectionType,
                UniqueId = server.Id,
                VMName = server.Name,
                Name = server.Name,
                ConfigStatus = ResourceConfigOperationStatus.Success,
                RuntimePowerState = GetRuntimeState(server.Status),
                GuestGuestState = server.Status,
                IsRuntimeDataValid = true,
                LastUpdatedTime = DateTime.UtcNow
            };
        }

        public static ResourceRuntimeState GetRuntimeState(string status)
        {
            // Matching is exact and case-sensitive. Any other text, such as "PAUSED" or "active",
            // gives Unknown.
            switch (status)
            {
                case "ACTIVE": return ResourceRuntimeState.Running;
                case "SHUTOFF": return ResourceRuntimeState.Stopped;
                case "SUSPENDED": return ResourceRuntimeState.Suspended;
                default: return ResourceRuntimeState.Unknown;
            }
        }

        /// <summary>Sends the server action (on, off, rebootGuest, suspend, resume) for the VM's server.</summary>
        public override async Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, string userName, VMOperationInput input)
        {
            IVMConfigData vmConfig;
            using (var vcRepo = VConnectRepoFactory.Create())
                vmConfig = vcRepo.GetVMConfig(subscriptionId, input.VMConfigId);
            // The action is addressed by the stored UniqueId in the config's project. IsSuccess
            // and Message come from the HTTP response.
            var client = new VConnectOpenStackClient(_connection, vmConfig.GetCustomProperty("ProjectId"));
            var response = await client.MakeServerAction(vmConfig.UniqueId, input.Operation);
            return new VMOperationResultOut
            {
                VMName = vmConfig.VMName,
                Operation = input.Operation,
                IsSuccess = response.IsSuccessStatusCode,
                Message = response.ReasonPhrase
            };
        }
    }
}
