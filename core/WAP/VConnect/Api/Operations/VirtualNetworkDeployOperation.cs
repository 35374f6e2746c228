/*
 * Starts the creation of one virtual network for a subscription, then reports on it until it is
 * finished. Execute loads a network template, builds a VM template definition from it, and picks
 * the first enabled connection for that definition's connection type. It then finds a network name
 * not yet in use and asks the tenant VM controller to create the deployment. It returns a
 * wait-for-async result that carries the deployment ids. GetAsyncResult reads its state string
 * back into the same nested data shape, looks up each resource config, and reports an error,
 * waiting, or success.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Operations
{
    /// <summary>
    /// The public properties are the operation's inputs and must be set before Execute runs.
    /// </summary>
    public class VirtualNetworkDeployOperation : VConnectOperation
    {
        private string _subscriptionId;
        private string _userName;
        private string _resourceGroupName;
        private string _vmTemplateName;
        private string _roleName;
        private long _resourceTemplateId;
        private string _networkTemplateId;

        public VirtualNetworkDeployOperation(IVConnectOpsProviderRepositoryFactory repository,
                                        JsonParameters inputParameters)
            : base(repository, inputParameters)
        {

        }
        public string SubscriptionId
        {
            get { return _subscriptionId; }
            set { _subscriptionId = value; }
        }
      
        /// <summary>
        /// Backed by _userName, this value is used both as the user argument to
        /// CreateNetworkDeployments and as CreatedOrUpdatedBy on the network input.
        /// </summary>
        public string UserEmailId
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string ResourceGroupName
        {
            get { return _resourceGroupName; }
            set { _resourceGroupName = value; }
        }
        public string VmTemplateName
        {
            get { return _vmTemplateName; }
            set { _vmTemplateName = value; }
        }
        public string RoleName
        {
            get { return _roleName; }
            set { _roleName = value; }
        }
    
        /// <summary>
        /// ResourceTemplateId is passed straight to CreateNetworkDeployments, while the string
        /// NetworkTemplateId is used only to fetch the template at the start of Execute.
        /// </summary>
        public long ResourceTemplateId
        {
            get { return _resourceTemplateId; }
            set { _resourceTemplateId = value; }
        }
        public string NetworkTemplateId
        {
            get { return _networkTemplateId; }
            set { _networkTemplateId = value; }
        }
        public override OperationResult Execute()
        {
            using (var repository = RepositoryFactory.Create())
            {
                // The template is looked up by NetworkTemplateId; VmTemplateName does not take
                // part in the lookup and appears only in the error message below.
                var vNetworkTemplateDefData = ResourceTemplateDeploymentHelper.GetTemplate(repository, NetworkTemplateId);
                // A null definition ends the operation with an error before any connection or
                // network is touched.
                var vmDefinition = VMTemplateDefsService.CreateVMTemplateDef(false, vNetworkTemplateDefData, null, null);
                if (vmDefinition == null)
                {
                    return OperationResult.GetCompletedWithError(string.Format("VMDefinition for subscriptionId: {0} and vmTemplateName: {1} could not be found", SubscriptionId, VmTemplateName), null, null);
                }

                // If several connections are enabled, only the first one the repository returns is
                // used.
                var ConnectionData = repository.GetSubscriptionConnectionInfos(SubscriptionId, vmDefinition.ConnectionType.Value).FirstOrDefault(data => data.ConnectionEnabled == true);
                
                if (ConnectionData == null)
                {
                    return OperationResult.GetCompletedWithError(string.Format("ConnectionData for subscriptionId: {0}, vmConnectionType: {1} and vmTemplateId: {2} could not be found", SubscriptionId, vmDefinition.Description, vmDefinition.VMTemplateId), null, null);
                }
                // The cast requires the operation's RepositoryFactory to also implement
                // IVConnectRepositoryFactory.
                var manager = ConnectionManager.GetTenantVMController((IVConnectRepositoryFactory)RepositoryFactory, ConnectionData.ConnectionId);
                var retry = false;
                var count = 0;
                var uniquenessSuffix = "_xslb";
                var networkInputs = new List<NetworkInput>();
                // The retry flag works as a done flag: the loop exits after the first name that no
                // network uses. The counter is incremented as the name is built. For RoleName
                // "web", if web_xslb0 and web_xslb1 exist, the third pass picks web_xslb2.
                while (!retry)
                {
                    var networkName = RoleName + uniquenessSuffix + count++;
                    if (NetworkIsPresent(repository, SubscriptionId, ConnectionData.ConnectionId, networkName))
                    {
                        // Because count is already incremented, this trips only when every name
                        // from suffix 0 through 10000 is taken, which is 10001 lookups.
                        if (count > 10000)
                        {
                            return OperationResult.GetCompletedWithError("Network Deployment Failed. Infinite loop encountered while generating unique network name", null, null);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    // The network template id sent is the definition's VMTemplateId, not the
                    // NetworkTemplateId input.
                    var networkInput = new NetworkInput()
                    {
                        NetworkName = networkName,
                        DisplayName = networkName,
                        ConnectionType = ConnectionData.ConnectionType,
                        ConnectionId = ConnectionData.ConnectionId,
                        ResourceGroupName = ResourceGroupName,
                        IsCreateMode = true,
                        CreatedOrUpdatedBy = UserEmailId,
                        NetworkTemplateId = vmDefinition.VMTemplateId,
                    };
                    // Exactly one network input is added, so the list sent for deployment always
                    // has a single entry.
                    networkInputs.Add(networkInput);
                    retry = true;
                }
                var deployments = manager.CreateNetworkDeployments(SubscriptionId, UserEmailId, ResourceTemplateId, networkInputs);
                var asyncData = new VirtualNetworkDeploymentOpAsyncData();
                foreach (var dep in deployments)
                {
                    // The deployment's ResourceId string is parsed as an Int32; a non-numeric
                    // value throws a FormatException here. The parsed value is the id that
                    // GetAsyncResult later uses to fetch the resource config.
                    asyncData.VirtualNetworkDeployments.Add(new VirtualNetworkDeploymentInfo() { ResourceName = dep.ResourceName, DeploymentId = dep.DeploymentId, ResourceConfigId = Int32.Parse(dep.ResourceId) });
                }
                // The async data holds one entry per returned deployment and becomes the state for
                // later GetAsyncResult calls.
                return OperationResult.GetWaitForAsyc("Create Network Deployment started successfully", asyncData, 0);
            }
        }

        /// <summary>
        /// Returns true when the repository finds at least one VirtualNetwork resource config with
        /// this exact name for the subscription and connection. A null result counts as not
        /// present.
        /// </summary>
        private bool NetworkIsPresent(IVConnectOpsProviderRepository repository, string subscriptionId, int connectionId, string networkName)
        {
            var networks = repository.GetResourceConfigWithName(subscriptionId, connectionId, networkName, ResourceConfigType.VirtualNetwork);
            if (networks == null)
            {
                return false;
            }
            return networks.Any();
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            // The state string is expected to hold the VirtualNetworkDeploymentOpAsyncData written
            // by Execute.
            var input = JsonConvert.DeserializeObject<VirtualNetworkDeploymentOpAsyncData>(asyncState);
            using (var repository = RepositoryFactory.Create())
            {
                foreach (var networkDeployment in input.VirtualNetworkDeployments)
                {
                    var resourceConfig = repository.GetResourceConfig(networkDeployment.ResourceConfigId);
                    // The list is created anew for each deployment, so it never holds more than
                    // that one network's message.
                    List<string> nonReadyConfigNames = new List<string>();

                    // Deleted and Error end the polling with an error at once, Created lets the
                    // loop go on to the next network, and any other state counts as not ready.
                    switch (resourceConfig.CurrentState)
                    {
                        case ResourceConfigState.Deleted:
                            return OperationResult.GetCompletedWithError(string.Format("Network '{0}' with resource Id '{1}' has already been deleted", resourceConfig.ResourceName, resourceConfig.Id, resourceConfig.CurrentState), null, null);
                        case ResourceConfigState.Error:
                            return OperationResult.GetCompletedWithError(string.Format("Network '{0}' with resource Id '{1}' is in state '{2}'. Failure message: '{3}'", resourceConfig.ResourceName, resourceConfig.Id, resourceConfig.CurrentState, resourceConfig.LastOperationMessage), null, null);
                        case ResourceConfigState.Created:
                            // Do nothing in this case
                            break;
                        default:
                            nonReadyConfigNames.Add(string.Format("Network: '{0}' with ResourceId: '{1}' is not ready", resourceConfig.ResourceName, resourceConfig.Id));
                            break;
                    }
                    // A not-ready network whose OperationStatus is Failed ends with an error.
                    // Otherwise the same input is returned as the async state so polling repeats.
                    // The method returns at the first not-ready network, so later entries are not
                    // checked in this pass.
                    if (nonReadyConfigNames.Count > 0)
                    {
                        if (resourceConfig.OperationStatus == ResourceConfigOperationStatus.Failed)
                        {
                            return OperationResult.GetCompletedWithError(string.Format("Network '{0}' with resourceId '{1}' is in state '{2}'. Failure message: '{3}'", resourceConfig.ResourceName, resourceConfig.Id, resourceConfig.OperationStatus, resourceConfig.LastOperationMessage), null, asyncState);
                        }
                        return OperationResult.GetWaitForAsyc(string.Format("{0} yet to be ready", string.Join(", ", nonReadyConfigNames)), input, 0);
                    }
                }
            }
            // Reached only when every listed deployment is in the Created state, and also when the
            // list is empty.
            return OperationResult.GetSuccess("Virtual Network Deployment Successful", null);
        }

        /// <summary>
        /// One entry per created deployment. ResourceConfigId is an int to match the Int32.Parse in
        /// Execute and the id used for GetResourceConfig.
        /// </summary>
        public class VirtualNetworkDeploymentInfo
        {
            private long _deploymentId;
            private int _resourceConfigId;
            private string _resourceName;
            public VirtualNetworkDeploymentInfo() { }
            public long DeploymentId
            {
                get
                {
                    return _deploymentId;
                }
                set
                {
                    _deploymentId = value;
                }
            }

            public int ResourceConfigId
            {
                get
                {
                    return _resourceConfigId;
                }
                set
                {
                    _resourceConfigId = value;
                }
            }

            public string ResourceName
            {
                get
                {
                    return _resourceName;
                }
                set
                {
                    _resourceName = value;
                }
            }
        }

        /// <summary>
        /// The constructor creates an empty list so that Execute can add entries without a null
        /// check.
        /// </summary>
        public class VirtualNetworkDeploymentOpAsyncData
        {
            private List<VirtualNetworkDeploymentInfo> _virtualNetworkDeployments;
            public VirtualNetworkDeploymentOpAsyncData()
            {
                this.VirtualNetworkDeployments = new List<VirtualNetworkDeploymentInfo>();
            }
            public List<VirtualNetworkDeploymentInfo> VirtualNetworkDeployments
            {
                get
                {
                    return _virtualNetworkDeployments;
                }
                set
                {
                    _virtualNetworkDeployments = value;
                }
            }
        }
    }
}
