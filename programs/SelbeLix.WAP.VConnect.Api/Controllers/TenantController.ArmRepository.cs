using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Resources.Models;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Service;
using Microsoft.Azure.Management.Compute;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController
    {
        /// <summary>
        /// A context of its own, for work saved apart from the caller's open context.
        /// </summary>
        private VConnectDataContext GetDataContext(bool separateContext)
        {
            return GetDataContext();
        }

        /// <summary>
        /// The Azure resource group (with its location) behind the tenant's resource group, read
        /// through the Azure connection.
        /// </summary>
        private async Task<ResourceGroupExtended> InternalGetAzureResourceGroupAsync(string subscriptionId, int connectionId, long resourceGroupId, ConnectedUserInfo user)
        {
            using (var context = GetDataContext())
            {
                var resourceGroup = GetResourceGroup(subscriptionId, resourceGroupId, context);
                var connection = new AzureConnection(context.PlatformConnections.Single(c => c.ConnectionId == connectionId));
                return await DiscoverAzureVMsOp.CreateArmHelper(connection).GetResourceGroup(resourceGroup.Name);
            }
        }

        /// <summary>
        /// The Azure compute client of the subscription connection's Azure connection.
        /// </summary>
        private async Task<ComputeManagementClient> GetComputeManagementClient(ISubscriptionConnectionsData subscriptionConnection)
        {
            using (var context = GetDataContext())
            {
                var platformConnection = context.PlatformConnections.Single(c => c.ConnectionId == subscriptionConnection.ConnectionId);
                return await GetOrCreateConnectionProvider(platformConnection).ArmHelper.GetComputeManagementClient();
            }
        }

        /// <summary>
        /// The Data Domain service of a subscription's Data Domain connection, read from its stored
        /// connection (address and login) and keeping the subscription scope.
        /// </summary>
        private DataProtectionService GetDataDomainService(VConnectDataContext context, DataDomainConnection connection)
        {
            var stored = new DataDomainConnection(context.GetPlatformConnection(connection.ConnectionId)) { ScopeId = connection.ScopeId };
            return new DataProtectionService(RepositoryFactory, new DataDomainManager(stored));
        }
    }
}
