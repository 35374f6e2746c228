/*
 * Runs a connection script that creates a resource, then records the outcome on a resource config
 * record. Execute opens a repository and creates or updates the tenant through the SPF networks
 * service. It then runs the wrapped ConnectionScriptOp and marks the config Completed/Created on
 * success or Failed/Error otherwise. On success, UpdateResourceInfo reads the script's JSON
 * details for the resource id and name and stores them on the config as an SPF network model.
 * PlatformConnectionId, SubscriptionId, UserEmailId and ResourceConfigDataId must be set before
 * Execute; GetAsyncResult is not supported.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;

namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    public class CreateResourceScriptOp : AbstractVCenterOperation
    {
        private string networkName;
        private int networkTemplateId;
        private int resourceConfigDataId;
        private string resourceGroupName;
        private long resourceTemplateId;
        private string userEmailId;
        private ParameterValues commandParams;
        private ConnectionScriptOp scriptOperation;
        private IVConnectOpsProviderRepositoryFactory repositoryFactory;

        public int PlatformConnectionId { get; set; }
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Wraps a ConnectionScriptOp built from the same repository factory and input parameters;
        /// Execute delegates the script run to it.
        /// </summary>
        public CreateResourceScriptOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
            this.operation = new ConnectionScriptOp(repository, inputParameters);
        }

        public string NetworkName
        {
            get { return networkName; }
            set { networkName = value; }
        }

        public int NetworkTemplateId
        {
            get { return networkTemplateId; }
            set { networkTemplateId = value; }
        }

        public int ResourceConfigDataId
        {
            get { return resourceConfigDataId; }
            set { resourceConfigDataId = value; }
        }

        public string ResourceGroupName
        {
            get { return resourceGroupName; }
            set { resourceGroupName = value; }
        }

        public long ResourceTemplateId
        {
            get { return resourceTemplateId; }
            set { resourceTemplateId = value; }
        }

        public string UserEmailId
        {
            get { return userEmailId; }
            set { userEmailId = value; }
        }

        public ParameterValues CommandParams
        {
            get { return commandParams; }
            set { commandParams = value; }
        }

        public override string OpDescription
        {
            get { return @"Create Script Container"; }
        }

        public ConnectionScriptOp operation
        {
            get { return scriptOperation; }
            set { scriptOperation = value; }
        }


        public IVConnectOpsProviderRepositoryFactory repository
        {
            get { return repositoryFactory; }
            set { repositoryFactory = value; }
        }

          public override OperationResult Execute()
        {
            // The same repo is used for the tenant step, the script run and every status update,
            // and it is disposed when Execute returns.
            using (var repo = RepositoryFactory.Create())
            {
                var repoResourceConfig = new ResourceConfigsService(false);
                try
                {
                    var spfVmCloudConnection = new SpfVmCloudConnection(repo.GetPlatformConnection(PlatformConnectionId));
                    // If the factory does not implement IVConnectRepositoryFactory, the cast
                    // throws InvalidCastException. That exception lands in the catch below, which
                    // marks the config Failed/Error.
                    var spfNetworksService = new SpfVmCloudNetworksService((IVConnectRepositoryFactory)RepositoryFactory, false);
                    // Runs before the script, so an exception here means the script never runs and
                    // the catch sets the Failed/Error status.
                    spfNetworksService.CreateOrUpdateTenant(PlatformConnectionId, UserEmailId, SubscriptionId);
                    var returnResult = operation.InternalExecute(repo, true, null);
                    if (returnResult.IsSuccess)
                    {
                        repoResourceConfig.UpdateResourceConfigOpStatus(ResourceConfigDataId,
                            ResourceConfigOperationStatus.Completed, ResourceConfigState.Created, repo);
                        // Status becomes Completed before the resource info is written. If
                        // UpdateResourceInfo throws, the catch overwrites it with Failed/Error.
                        UpdateResourceInfo(repo, returnResult, repoResourceConfig);
                    }
                    else
                    {
                        repoResourceConfig.UpdateResourceConfigOpStatus(ResourceConfigDataId,
                            ResourceConfigOperationStatus.Failed, ResourceConfigState.Error, repo);
                    }

                    // IsSuccess maps to Success or Failed, and the script's message and exception
                    // pass through unchanged.
                    return OperationResult.Get(returnResult.IsSuccess ? OperationResultStatus.Success : OperationResultStatus.Failed, returnResult.Message, returnResult.Exception);
                }
                catch (Exception ex)
                {
                    // A failed script and an exception both leave the config Failed/Error. The
                    // exception case returns CompletedWithError with the message and the full
                    // ex.ToString() text.
                    repoResourceConfig.UpdateResourceConfigOpStatus(ResourceConfigDataId,
                        ResourceConfigOperationStatus.Failed, ResourceConfigState.Error, repo);
                    return OperationResult.GetCompletedWithError(@"Unexpected exception during script execution: " + ex.Message, ex.ToString());
                }
            }
        }

        private void UpdateResourceInfo(IVConnectOpsProviderRepository repository, ExecutionTaskResult returnResult, ResourceConfigsService repoResourceConfig)
        {
            IResourceConfigData resourceConfigData = repository.GetResourceConfig(ResourceConfigDataId);
            // The ?. operator passes null to JsonParameters when the result carries no
            // JsonStringResult.
            var jsonResult = new JsonParameters(returnResult.GetResult<JsonStringResult>()?.DetailsJson);

            SpfSubnetModel spfSubnetModel = new SpfSubnetModel()
            {
                SubnetMask = @"255.255.255.0",
                StartingIP = @"0.0.0.0",
                NumIps = 0
            };
            // Only NetworkGuid and LogicalNetworkName come from the script output, read under the
            // result id and name keys; the other fields are empty or the acting user.
            SpfNetworkModel spfResourceInfo = new SpfNetworkModel()
            {
                Description = string.Empty,
                LogicalNetworkId = string.Empty,
                CreatedOrUpdatedBy = UserEmailId,
                NetworkGuid = jsonResult[Constants.CodedOp_RRId],
                LogicalNetworkName = jsonResult[Constants.CodedOp_RRName]
            };
            spfResourceInfo.SpfSubnets.Add(spfSubnetModel);
            // Both casts need the concrete ResourceConfigData and IVConnectRepository types. Any
            // other type throws InvalidCastException, which Execute's catch turns into
            // Failed/Error.
            repoResourceConfig.UpdateResourceConfigProperties((Api.Data.ResourceConfigs.ResourceConfigData)resourceConfigData, spfResourceInfo,
                (IVConnectRepository)repository);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            // Always throws; this operation only completes synchronously through Execute.
            throw new NotSupportedException();
        }
    }
}
