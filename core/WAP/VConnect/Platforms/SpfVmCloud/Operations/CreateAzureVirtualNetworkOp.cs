/*
 * Creates an Azure virtual network as one operation step. Execute loads a resource template and a
 * VM template definition from the repository, merges them with the network name into sanitized
 * deployment parameters, and sends an AzureNetworkInput in create mode to NetworksService. The
 * properties must be set before Execute runs, since Execute reads only them plus the connection
 * and subscription held by the base operation. A service outcome maps to Success or Failed, while
 * any thrown exception is recorded against the resource config and returned as a
 * completed-with-error result.
 */
namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
  using SelbeLix.WAP.Common;
  using SelbeLix.WAP.VConnect.Api.Service;
  using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
  using SelbeLix.WAP.VConnect.DataContracts;
  using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
  using SelbeLix.WAP.VConnect.Public.Contracts;
  using SelbeLix.Operations.Common;
  using ParamVal = SelbeLix.WAP.Common.ParamVal;
  using System;

  public class CreateAzureVirtualNetworkOp : AbstractAzureOperation
  {
    /// <summary>
    /// Backing fields for the public properties below; Execute reads some of them directly, so an
    /// unset one is passed on as null or 0.
    /// </summary>
    private string networkName;
    private int networkTemplateId;
    private int resourceConfigDataId;
    private string userEmailId;
    private string resourceGroupName;
    private long resourceTemplateId;

    /// <summary>
    /// Initializes an instance of CreateAzureVirtualNetworkOp
    /// </summary>
    public CreateAzureVirtualNetworkOp(
        IVConnectOpsProviderRepositoryFactory repository,
        JsonParameters inputParameters)
        : base(repository, inputParameters)
    {
    }

    /// <summary>
    /// Gets or sets the network name
    /// </summary>
    public string NetworkName
    {
      get { return this.networkName; }
      set { this.networkName = value; }
    }
    /// <summary>
    /// Gets or sets the network template id
    /// </summary>
    public int NetworkTemplateId
    {
      get { return this.networkTemplateId; }
      set { this.networkTemplateId = value; }
    }
    /// <summary>
    /// Gets or sets resource config data id
    /// </summary>
    public int ResourceConfigDataId
    {
        get { return this.resourceConfigDataId; }
        set { this.resourceConfigDataId = value; }
    }
    /// <summary>
    /// Gets or sets the user email id
    /// </summary>
    public string UserEmailId
    {
        get { return this.userEmailId; }
        set { this.userEmailId = value; }
    }
    /// <summary>
    /// Gets or sets the resource group name
    /// </summary>
    public string ResourceGroupName
    {
        get { return this.resourceGroupName; }
        set { this.resourceGroupName = value; }
    }
    /// <summary>
    /// Gets or sets the resource template id
    /// </summary>
    public long ResourceTemplateId
    {
        get { return this.resourceTemplateId; }
        set { this.resourceTemplateId = value; }
    }
    /// <summary>
    /// Gets the operation description
    /// </summary>
    public override string OpDescription
    {
      get { return "Create @AZURE virtual network on @AzureNetworkStoreSpaceFull"; }
    }

    /// <summary>
    /// Executes the CreateAzureVirtualNetworkOp 
    /// </summary>
    public override OperationResult Execute()
    {
      // A repository is created for each call and disposed when Execute returns; the catch block
      // sits inside the using so it can still write the error through the same repository.
      using (var repository = this.RepositoryFactory.Create())
      {
        try
        {
          // ResourceTemplateId is a long and NetworkTemplateId an int; the two lookups load
          // different records, and both feed the parameter merge below.
          var networkTemplate = repository.GetResourceTemplateData(this.ResourceTemplateId);
          var vmNetworkTemplateDef = repository.GetVMTemplateDef(this.networkTemplateId);
         
          var fullNetworkTemplateDeploymentParams = ParamDefHelper.GetSanitizedNetworkTemplateDeploymentParams(
              networkTemplate,
              this.NetworkName,
              vmNetworkTemplateDef);
          NetworksService networkService = new NetworksService(this.RepositoryFactory, false);
          // Each template value is found by exact name, so the first match wins when a name
          // repeats; a null parameter set or a missing name yields an empty string rather than
          // null. The display name and the network name are the same value.
          var createdOrModifiedSpfNetwork = new AzureNetworkInput
          {
            ResourceConfigId = this.ResourceConfigDataId,
            ConnectionId = this.Connection.ConnectionId,
            ConnectionType = this.Connection.ConnectionType,
            CreatedOrUpdatedBy = this.UserEmailId,
            DisplayName = this.NetworkName,
            IsCreateMode = true,
            NetworkName = this.NetworkName,
            ResourceGroupName = this.ResourceGroupName,
            AddressSpace = fullNetworkTemplateDeploymentParams?.Values.Find((ParamVal a) => a.Name == "AddressSpace")?.Value ?? string.Empty,
            SubnetName = fullNetworkTemplateDeploymentParams?.Values.Find((ParamVal a) => a.Name == "SubnetName")?.Value ?? string.Empty,
            Subnets = fullNetworkTemplateDeploymentParams?.Values.Find((ParamVal a) => a.Name == "Subnets")?.Value ?? string.Empty,
            WAPSubscriptionId = this.SubscriptionId,
            WAPUserId = this.UserEmailId
          };
          OperationResultOut opResult = networkService.CreateOrUpdateAzureNetwork(this.SubscriptionId, createdOrModifiedSpfNetwork);
          // A false IsSuccess becomes Failed, with the service's error message and details passed
          // through; unlike the catch path, this does not mark the resource config as errored.
          OperationResult result = OperationResult.Get(opResult.IsSuccess ? OperationResultStatus.Success : OperationResultStatus.Failed, opResult.ErrorMessage, opResult.ErrorDetails, null, null, 100);

          return result;
        }
        catch (Exception ex)
        {
          // Only exceptions land here, whether from the repository lookups, the parameter merge or
          // the service call; the prefixed message is stored on the resource config, and the full
          // exception text goes into the result details.
          string systemErrorMessage = "Experienced error while creating the virtual network. " + ex.Message;
          repository.UpdateResourceConfigOnError(this.resourceConfigDataId, systemErrorMessage);
          return OperationResult.GetCompletedWithError(systemErrorMessage, ex.ToString(), null);
        }
      }
    }
  }
}
