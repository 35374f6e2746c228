/*
 * Declares the contracts for virtual machine services that are scoped by subscription identifier.
 * IVirtualMachinesService extends ICommonVirtualMachinesService, so an implementation must provide
 * both sets of members. The shared set covers VM name finalization and prevalidation, deployment
 * creation, resource template options and parameter scripts. The tenant set covers config
 * creation, listing, querying, updating, screenshots, console links and migration. Many members
 * take an IVConnectRepository or IVConnectRepositoryFactory, so the caller supplies the data
 * access each call runs against.
 */
using System.Collections.Generic;
using System.Linq;

using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.WindowsAzure.Management.Models;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// CreateResourceConfig here has the same signature as the base member, so a single public
    /// implementation method satisfies both declarations.
    /// </summary>
    public interface IVirtualMachinesService : ICommonVirtualMachinesService
    {
        IVMConfigData CreateVMConfig(string subscriptionId, CreateVMConfigInput input, string currentUserName,
            IVConnectRepository context);

        IResourceConfigData CreateResourceConfig(string subscriptionId, NetworkInput input, string currentUserName,
            IVConnectRepositoryFactory context);

        /// <summary>
        /// Looks up one VM either by config id or, in the next member, by resource group and VM
        /// name; both take screenshotBase and imageBase per call.
        /// </summary>
        VMInfoOut GetVirtualMachineTenant(string subscriptionId, int vmConfigId, string screenshotBase, string imageBase);

        VMInfoOut GetVirtualMachineTenantByName(string subscriptionId, string resourceGroup, string vmName,
            string screenshotBase, string imageBase);

        List<VMInfoOut> GetVirtualMachinesTenantByState(string subscriptionId, ResourceConfigState state,
            string screenshotBase, string imageBase);

        /// <summary>
        /// Overloads the base GetVirtualMachinesTenant by adding screenshotBase and imageBase ahead
        /// of the connected user.
        /// </summary>
        List<VMInfoOut> GetVirtualMachinesTenant(string subscriptionId, string screenshotBase, string imageBase, ConnectedUserInfo connectedUser);

        bool IsVMNameInUse(ValidateVMNameInput input);

        bool IsVMNameValid(ValidateVMNameInput input);

        List<ComputeInstanceOut> GetComputeInstances();

        List<ResourceGroupInfo> GetSubscriptionResourceGroups(string subscriptionId);
        /// <summary>
        /// Callers may omit group, which then defaults to null.
        /// </summary>
        List<ComputeInstanceOut> GetComputeInstancesForCreateVM(IVConnectRepository context, string group = null);
        CreateVMOptions GetCreateVMOptions(string subscriptionId, ISubscriptionConnectionsData subConnection);
        List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(string subscriptionId, bool isEnabledOnly);

        /// <summary>
        /// gridOptions defaults to null; GetAllVirtualMachines takes neither a business unit filter
        /// nor grid options.
        /// </summary>
        QueryResult<VMInfoOut> GetVirtualMachines(string subscriptionId, string screenshotBase, string imageBase, string vmNameFilter, string userAccountFilter, string businessUnitFilter, Query gridOptions = null);
        QueryResult<VMInfoOut> GetAllVirtualMachines(string subscriptionId, string screenshotBase, string imageBase, string vmNameFilter, string userAccountFilter);

        /// <summary>
        /// Takes and returns an IQueryable, so the result can still be composed with further query
        /// operators before it is executed.
        /// </summary>
        IQueryable<VMConfigSubscription> SortAndFilter(IQueryable<VMConfigSubscription> query, Query gridOptions);

        void ResetVMConfigState(string subscriptionId, DeleteVMConfigInput input);

        /// <summary>
        /// This overload returns only a bool and works on config data the caller already holds,
        /// unlike the overloads below that return VMConfigDataInfo.
        /// </summary>
        bool UpdateVMConfig(IVConnectRepository context, UpdateVMConfigInput input,
            IVMConfigData data);

        /// <summary>
        /// Gets the vm config properties in context
        /// </summary>
        /// <param name="data">when specified, will not fetch the operation object</param>
        VMConfigDataInfo UpdateVMConfig(IVConnectRepository context, string subscriptionId, UpdateVMConfigInput input, ICallLogData data = null);

        /// <summary>
        /// The overloads step down in what the caller passes: repository and subscription,
        /// subscription only, or input only.
        /// </summary>
        VMConfigDataInfo UpdateVMConfig(UpdateVMConfigInput input);

        VMConfigDataInfo UpdateVMConfig(string subscriptionId, UpdateVMConfigInput input, ICallLogData data = null);

        ParamDef GetVMCustomCommandParameters(int commandId, bool isForUserInput = true);

        byte[] GetScreenShot(string subscriptionId, ScreenshotInput input);

        string GetVMConsoleConnectUrl(IVConnectRepository context, string subscriptionId, GuacamoleProperties properties, string currentUsername);

        void RemoveDuplicateVcenterVmsForSubscription(string subscriptionId, string userName = null);

        /// <summary>
        /// For move vm between subscription ...
        /// </summary>
        CustomCommandResultOut MigrateVmBetweenSubscriptions(IVConnectRepository context, MigrateVmInput input, string userName);

        /// <summary>Sets the parameters that have a data-source script to the value and options their script gives.</summary>
        System.Threading.Tasks.Task UpdateParamsWithValueSetWith(string subscriptionId, ParamDef paramDef, IVConnectRepository context, string userName);
    }

    public interface ICommonVirtualMachinesService
    {
        /// <summary>
        /// Base overload that needs only the subscription and connected user, without screenshot or
        /// image base paths.
        /// </summary>
        List<VMInfoOut> GetVirtualMachinesTenant(string subscriptionId, ConnectedUserInfo connectedUser);

        IResourceConfigData CreateResourceConfig(string subscriptionId, NetworkInput input, string currentUserName,
           IVConnectRepositoryFactory context);
        /// <summary>
        /// Returns the VM name as a string for the given create input, resolved against the
        /// caller's repository.
        /// </summary>
        string FinalizeAndGetVMName(string subscriptionId, CreateVMConfigInput input, IVConnectRepository context);

        /// <summary>
        /// Validates name and project and creates deployments
        /// </summary>
        ICollection<IDeploymentData> CreateVmDeployments(SelbeLix.WAP.VConnect.Common.Service.CreateVmDeploymentsParams createVmDeploymentsParams);
        ICollection<IDeploymentData> CreateNetworkDeployments(CreateNetworkDeploymentParams createVmDeploymentsParams);
        /// <summary>
        /// Returns a VMNameValidationOut rather than the bool that IsVMNameValid and IsVMNameInUse
        /// give.
        /// </summary>
        VMNameValidationOut PreValidateVMName(ValidateVMNameInput input, IVConnectRepository context);

        /// <summary>
        /// resourceTemplateId is optional and defaults to null.
        /// </summary>
        ResourceTemplateDeployOptions GetResourceTemplateDeployOptions(string subscriptionId,
            long? resourceTemplateId = null);

        ResourceTemplateCreateOptions GetResourceTemplateCreateOptions(string subscriptionId);


        DeploymentRequestCreateOptions GetDeploymentRequestCreateOptions(string subscriptionId);

        /// <summary>
        /// The data-source and validation script calls take the same ParameterScriptInput but
        /// return different result types.
        /// </summary>
        ParameterRemoteSourceOut InvokeParameterDataSourceScript(ParameterScriptInput input, string subscriptionId, string userName, IVConnectRepository context);

        ParameterValidationOut InvokeParameterValidationScript(ParameterScriptInput input, string subscriptionId, string userName, IVConnectRepository context);
    }
}
