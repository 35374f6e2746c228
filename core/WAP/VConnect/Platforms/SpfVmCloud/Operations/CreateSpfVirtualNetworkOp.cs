/*
 * Creates a virtual network on the SPF VM cloud platform as one operation step, following the same
 * path as the Azure variant with a different input type and service call. Execute loads a resource
 * template and a VM template definition, merges them with the network name into sanitized
 * deployment parameters, and builds an SpfNetworkInput in create mode from named values, including
 * an integer IP count. NetworksService then creates the network for the current subscription. A
 * service result maps to Success or Failed; a thrown exception is stored on the resource config
 * and returned as completed with error.
 */
namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
  using SelbeLix.WAP.Common;
  using SelbeLix.WAP.VConnect.Api.Service;
  using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
  using SelbeLix.WAP.VConnect.Common;
  using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
  using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations;
  using SelbeLix.WAP.VConnect.Public.Contracts;
  using SelbeLix.Operations.Common;
  using System;

  public class CreateSpfVirtualNetworkOp : AbstractSpfVmCloudOperation
  {
    /// <summary>
    /// Backing fields for the properties; Execute reads networkTemplateId and resourceConfigDataId
    /// directly, so these must be assigned before it runs, or they are sent on as 0.
    /// </summary>
    private string networkName;
    private int networkTemplateId;
    private int resourceConfigDataId;
    private string userEmailId;
    private string resourceGroupName;
    private long resourceTemplateId;

    /// <summary>
    /// Initializes an instance of CreateSpfVirtualNetworkOp
    /// </summary>
    public CreateSpfVirtualNetworkOp(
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
      get { return "Create virtual network"; }
    }

    /// <summary>
    /// Executes the CreateSpfVirtualNetworkOp 
    /// </summary>
    public override OperationResult Execute()
    {
      // The repository lives for the whole call, including the catch block, which uses it to
      // record the error before disposal.
      using (var repository = this.RepositoryFactory.Create())
      {
        try
        {
          // Two lookups by different ids: the resource template by its long id and the VM template
          // definition by the int network template id.
          var networkTemplate = repository.GetResourceTemplateData(this.ResourceTemplateId);
          var vmNetworkTemplateDef = repository.GetVMTemplateDef(this.networkTemplateId);
            
          var fullNetworkTemplateDeploymentParams = ParamDefHelper.GetSanitizedNetworkTemplateDeploymentParams(
                    networkTemplate,
                    this.NetworkName,
                    vmNetworkTemplateDef);
          NetworksService networkService = new NetworksService(this.RepositoryFactory, false);
          // NumIPs is fetched separately because its text must become an int. When the parameter
          // or the whole set is missing, NumIps is 0; otherwise its value goes through TryParseInt
          // with 0 as the second argument.
          var numIpsParam = fullNetworkTemplateDeploymentParams?.Values.Find(_ => _.Name == "NumIPs");
         
          // Each string field takes the first parameter whose name matches exactly, or an empty
          // string when there is none, so the input never carries null for these fields.
          var createdOrModifiedSpfNetwork = new SpfNetworkInput
          {
            ResourceConfigId = this.ResourceConfigDataId,
            ConnectionId = this.Connection.ConnectionId,
            ConnectionType = this.Connection.ConnectionType,
            CreatedOrUpdatedBy = this.UserEmailId,
            DisplayName = this.NetworkName,
            IsCreateMode = true,
            NetworkName = this.NetworkName,
            ResourceGroupName = this.ResourceGroupName,
            Description = fullNetworkTemplateDeploymentParams?.Values.Find(_ => _.Name == "Description")?.Value ?? string.Empty,
            LogicalNetworkId = fullNetworkTemplateDeploymentParams?.Values.Find(_ => _.Name == "LogicalNetworkId")?.Value ?? string.Empty,
            SubnetMask = fullNetworkTemplateDeploymentParams?.Values.Find(_ => _.Name == "SubnetMask")?.Value ?? string.Empty,
            StartingIP = fullNetworkTemplateDeploymentParams?.Values.Find(_ => _.Name == "StartingIP")?.Value ?? string.Empty,
            NumIps = numIpsParam != null ? StringExtenstions.TryParseInt(numIpsParam.Value, 0) : 0
          };

          OperationResultOut opResult = networkService.CreateOrUpdateSpfNetwork(
            this.SubscriptionId,
            createdOrModifiedSpfNetwork);
          // The service's success flag alone decides Success or Failed; its error text is copied
          // through, but a failure reported this way leaves the resource config untouched.
          OperationResult result = OperationResult.Get(opResult.IsSuccess ? OperationResultStatus.Success : OperationResultStatus.Failed, opResult.ErrorMessage, opResult.ErrorDetails, null, null, 100);

          return result;
        }
        catch (Exception ex)
        {
          // An exception thrown anywhere in the try block gets the fixed prefix, is saved as the
          // resource config's error, and is returned with the full exception text as details.
          string systemErrorMessage = "Experienced error while creating the virtual network. " + ex.Message;
          repository.UpdateResourceConfigOnError(this.resourceConfigDataId, systemErrorMessage);
          return OperationResult.GetCompletedWithError(systemErrorMessage, ex.ToString(), null);
        }
      }
    }
  }
}
