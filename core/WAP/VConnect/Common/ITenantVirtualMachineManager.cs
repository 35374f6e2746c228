/*
 * Declares the contract for tenant-level virtual machine work: creating, validating, updating and
 * deleting VM configurations, building deployments, running commands and power operations, and
 * reading machine details. Most members take a subscription id and user name first, which ties
 * each call to a tenant and a caller. The two AWS credential members instead take a config, a
 * connection id and a repository from the caller.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace SelbeLix.WAP.VConnect.Common
{
    public interface ITenantVirtualMachineManager
    {
        /// <summary>
        /// The optional template JSON defaults to null, so callers may leave it out.
        /// </summary>
        IVMConfigData CreateVmConfig(string subscriptionId, string userName, CreateVMConfigInput input, string operationsTemplateJson = null);
        /// <summary>
        /// Takes many inputs and returns many deployment records, so one call can cover several
        /// machines.
        /// </summary>
        ICollection<IDeploymentData> CreateVmDeployments(string subscriptionId, string userName, ICollection<CreateVMConfigInput> inputs);
        ICollection<IDeploymentData> CreateNetworkDeployments(string subscriptionId, string userName, long resourceTemplateId, ICollection<NetworkInput> inputs);
        bool IsVMNameInUse(ValidateVMNameInput input);
        VMNameValidationOut PreValidateVMName(ValidateVMNameInput input);
        /// <summary>
        /// Only this update and the read and power members return tasks; the rest are synchronous.
        /// </summary>
        Task<VMConfigDataInfo> UpdateVMConfig(string subscriptionId, string userName, UpdateVMConfigInput input);
        void DeleteVMConfig(string subscriptionId, string userName, DeleteVMConfigInput input);
        string DownloadRDP(string subscriptionId, string userName, DownloadRDPInput input);
        string GetAwsWindowsVMPassword(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context);
        string DownloadAwsKeyPair(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context);
        string DownloadConsoleConnect(string subscriptionId, string userName, VMOperationInput input);
        /// <summary>
        /// The same command input and command record can run two ways, as a script or as an
        /// operations template, and both give the same result type.
        /// </summary>
        CustomCommandResultOut ExecuteVMCustomCommandAsScript(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand);
        CustomCommandResultOut ExecuteVMCustomCommandAsOperationTemplate(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand);
        CreateVMOptions GetCreateVMOptions(string subscriptionId, string userName, ISubscriptionConnectionsData subConnection);
        UpdateVMOptions GetUpdateVMOptions(string subscriptionId, int vmConfigId, string userName);
        Task<VMInfoOut> GetVirtualMachine(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmName);
        /// <summary>
        /// Works like GetVirtualMachine but finds the machine by its unique id, not its name.
        /// </summary>
        Task<VMInfoOut> GetVirtualMachineByVmUniqueId(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmUniqueId);
        void ResetVirtualMachineState(string subscriptionId, string userName, DeleteVMConfigInput input);
        Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, string userName, VMOperationInput vmOperationInput);
        /// <summary>
        /// Returns raw bytes, and the contract sets no image format.
        /// </summary>
        byte[] GetScreenShot(string subscriptionId, ScreenshotInput input);
    }
}
