/*
 * Brings a stored VM configuration back in line with the machine as vSphere reports it. The
 * constructor reads the config id, the subscription id and the connection id from the JSON
 * parameters. Execute loads the config and the platform connection from a repository and queries
 * the VM by name through a VSphereClient limited to the config's resource pool and folder. On
 * success it writes runtime data, path and unique id back, sets a Created/Completed state and
 * records usage. On a failed lookup, or on an exception inside its try block, the static
 * MarkVmConfigFailed records an error state; ScriptOperation reuses that helper.
 */
using SelbeLix;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.VM;

using SimpleClient;
using SimpleService;

using System;
using System.Linq;
using System.Security;
using SelbeLix.WAP.VConnect.DataContracts;

/// <summary>
/// Restores a VM config by reading the VM's runtime data through the vSphere client
/// </summary>
internal sealed class RestoreVMOperation : VConnectOperation
{
    private string vmConfigName;
    private int connectionId;
    /// <summary>
    /// Only set inside Execute, from the loaded config, so it holds the enum default until Execute
    /// has run.
    /// </summary>
    private ConnectionTypeEnum connectionType;
    private int providerId;
    private int vmConfigId;
    private int operationTimeout;
    private ParameterValues paramVals;
    private string description;

    #region Constructor
    public RestoreVMOperation(IVConnectOpsProviderRepositoryFactory repositoryFactory, JsonParameters jp)
        :base(repositoryFactory, jp)
    {
        // The 0 passed to TryParseInt is the fallback value when the parameter is not a valid
        // integer.
        this.SetVmConfigId(jp.FirstOrDefault(c => c.Key.Equals("VMConfigId", StringComparison.InvariantCultureIgnoreCase)).Value.TryParseInt(0));
        // The config is looked up by the subscription id (kept as the VM config name) from the
        // "SubscriptionId" key. Key matching ignores case, as in ScriptOperation: JsonParameters
        // stores its keys in lower case.
        this.SetVmConfigName(jp.FirstOrDefault(c => c.Key.Equals("SubscriptionId", StringComparison.InvariantCultureIgnoreCase)).Value);

        // RefObjId carries the platform connection id that Execute later passes to
        // GetPlatformConnection.
        var refObjIdStr = jp.FirstOrDefault(c => c.Key.Equals("RefObjId", StringComparison.InvariantCultureIgnoreCase)).Value;
        this.SetConnectionId(refObjIdStr.TryParseInt(0));
    }
    #endregion

    #region Public methods
    public string GetOperationName()
    {
        return "RestoreVMOperation";
    }

    #region getters and setters

    public string GetVmConfigName()
    {
        return this.vmConfigName;
    }

    public void SetVmConfigName(string val)
    {
        this.vmConfigName = val;
    }

    public int GetConnectionId()
    {
        return this.connectionId;
    }

    public void SetConnectionId(int val)
    {
        this.connectionId = val;
    }

    public ConnectionTypeEnum GetConnectionType()
    {
        return this.connectionType;
    }

    public void SetConnectionType(ConnectionTypeEnum val)
    {
        this.connectionType = val;
    }

    public int GetProviderId()
    {
        return this.providerId;
    }

    public void SetProviderId(int val)
    {
        this.providerId = val;
    }

    public int GetVmConfigId()
    {
        return this.vmConfigId;
    }

    public void SetVmConfigId(int val)
    {
        this.vmConfigId = val;
    }

    public int GetOperationTimeout()
    {
        return this.operationTimeout;
    }

    public void SetOperationTimeout(int val)
    {
        this.operationTimeout = val;
    }


    public ParameterValues GetInputParams()
    {
        return this.paramVals;
    }

    public void SetInputParams(ParameterValues val)
    {
        this.paramVals = val;
    }

    public string GetDescription()
    {
        return this.description;
    }

    public void SetDescription(string val)
    {
        this.description = val;
    }


    #endregion

    public override OperationResult Execute()
    {
        using (var repository = RepositoryFactory.Create())
        {
            // The config is found by both the name and the id. These lookups run before the try
            // block, so an exception thrown here reaches the caller without the config being
            // marked failed.
            var vmConfig = repository.GetVMConfig(this.vmConfigName, this.vmConfigId);
            this.SetConnectionType(vmConfig.ConnectionType);

            var con = repository.GetPlatformConnection(this.connectionId);

            var vmDetails = VirtualMachineDetailsHelper.GetVMDetails(vmConfig);

            var connection = new VSphereConnectionInfo(con);

            // The location built from the stored details scopes the vSphere search to the config's
            // resource pool, folder and root folder path.
            var loc = new VMwareVMLocation(vmDetails.ResourcePoolName, vmDetails.FolderName, vmDetails.RootFolderPath);
            try
            {
                var client = new VSphereClient(connection, loc);

                var result = client.GetVMInfo(vmConfig.VMName, null, true);
                if (result.IsSuccess)
                {
                    var vm = result.GetResult<SimpleClient.VMInfo>();

                    VirtualMachinesService.UpdateVMRuntimeData(repository, vm, vmConfig);

                    // The path is written only when it is non-empty, so an empty reported path
                    // leaves any existing VMPathName property as it was.
                    if (!String.IsNullOrEmpty(vm.VMPathName))
                    {
                        vmConfig.SetCustomProperty("VMPathName", vm.VMPathName, false);
                    }

                    var opsName = "RestoreVM";
                    // The state and status are set on the config before
                    // UpdateVMConfigLastOperation receives it, the same order MarkVmConfigFailed
                    // uses for the error case.
                    vmConfig.CurrentState = ResourceConfigState.Created;
                    vmConfig.OperationStatus = ResourceConfigOperationStatus.Completed;
                    vmConfig.UniqueId = vm.UniqueId;
                    repository.UpdateVMConfigLastOperation(vmConfig, opsName,
                        server: Environment.MachineName);

                    // Usage is recorded only on this success path. The cast runs inside the try,
                    // so a repository that does not implement IVConnectRepository raises an
                    // exception that the catch turns into a failed config.
                    RawUsageHelper.AddRawUsageForNewConfigs((IVConnectRepository)repository, new IVMConfigData[] { vmConfig });
                }
                else
                {
                    string recordErrorMessage = "Unable to retrieve the VM details.";

                    RestoreVMOperation.MarkVmConfigFailed(repository, vmConfig, recordErrorMessage);
                    // A failed lookup ends as a CompletedWithError result rather than an
                    // exception.
                    return OperationResult.GetCompletedWithError(recordErrorMessage);
                }

                return OperationResult.GetSuccess("VM config restored");
            }
            catch (Exception e)
            {
                // The message is "Error:" followed by the exception message, and the full
                // e.ToString() is passed on as error details.
                string recordErrorMessage = "Error:" + e.Message;

                RestoreVMOperation.MarkVmConfigFailed(repository, vmConfig, recordErrorMessage);

                return OperationResult.GetCompletedWithError(recordErrorMessage, e.ToString());
            }
        }
    }

    /// <summary>
    /// The restore runs entirely within Execute, so there is no asynchronous result to poll.
    /// </summary>
    public override OperationResult GetAsyncResult(string token)
    {
        throw new NotSupportedException();
    }
    #endregion


    /// <summary>
    /// The message goes into the operation-name argument of UpdateVMConfigLastOperation, where the
    /// success path passes "RestoreVM". The server argument is the local machine name in both
    /// cases.
    /// </summary>
    public static void MarkVmConfigFailed(IVConnectOpsProviderRepository repository, IVMConfigData vmConfig, string message)
    {
        vmConfig.CurrentState = ResourceConfigState.Error;
        vmConfig.OperationStatus = ResourceConfigOperationStatus.CompletedWithError;

        repository.UpdateVMConfigLastOperation(vmConfig, message, server: Environment.MachineName);
    }
}
