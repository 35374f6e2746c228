using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    // What the tenant's deployment-request and deployment files (TenantController.DeploymentOperations,
    // .DeploymentRequests, .ServiceRequestListAndUserGroups, .RequestListAndImagePublishers) call and no built file holds.
    public sealed partial class TenantController
    {
        // This source keeps no template groups: every user and template is in group 0.
        private int GetUserTemplateGroupsId()
        {
            return 0;
        }

        private TenantApiClient GetApiClient()
        {
            return new TenantApiClient(this);
        }

        // Updates the VM the route names, in the input's subscription.
        private Task<VMConfigDataInfo> ForwardUpdateVMConfig(string vmId, UpdateVMConfigInput input)
        {
            input.VmConfigDataId = int.Parse(vmId);
            return this.UpdateVMConfig(input.SubscriptionId, input);
        }

        // The tenant API as its own client: the deployment requests it lists are this controller's.
        private sealed class TenantApiClient
        {
            private readonly TenantController controller;

            public TenantApiClient(TenantController controller)
            {
                this.controller = controller;
            }

            public TenantApiClient DeploymentRequests => this;

            public Task<List<DeploymentRequestInfoOut>> GetDeploymentRequests(string subscriptionId, int templateGroupId)
            {
                return Task.FromResult(this.controller.GetDeploymentRequests(subscriptionId, null));
            }
        }
    }
}
