using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Resources.Models;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;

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
    }
}
