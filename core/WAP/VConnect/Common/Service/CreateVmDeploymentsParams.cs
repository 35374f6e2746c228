/*
 * Bundles what is needed to create VM deployments: the owning subscription and user, the
 * configuration inputs, and two callbacks typed by VmDeploymentsCreator, one to create a VM
 * configuration and one to add a deployment. The constructor sets all five once, and they are
 * exposed read-only.
 */
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    public class CreateVmDeploymentsParams
    {
        public CreateVmDeploymentsParams(string subscriptionId, string userName,
            ICollection<CreateVMConfigInput> inputs, VmDeploymentsCreator.CreateVmConfigDelegate createVmConfigFn,
            VmDeploymentsCreator.AddVmDeploymentDelegate addVmDeploymentFn)
        {
            SubscriptionId = subscriptionId;
            UserName = userName;
            Inputs = inputs;
            CreateVmConfigFn = createVmConfigFn;
            AddVmDeploymentFn = addVmDeploymentFn;
        }

        public string SubscriptionId { get; }

        public string UserName { get; }

        public ICollection<CreateVMConfigInput> Inputs { get; }

        public VmDeploymentsCreator.CreateVmConfigDelegate CreateVmConfigFn { get; }

        public VmDeploymentsCreator.AddVmDeploymentDelegate AddVmDeploymentFn { get; }
    }
}
