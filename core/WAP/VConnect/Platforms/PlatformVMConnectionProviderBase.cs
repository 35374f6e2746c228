/*
 * Shared base for the public-cloud VM providers. Creating or deleting a VM only records it: the
 * config is stored or marked for deletion, and a deployment is added from the platform's coded
 * template, which derived classes supply through NewDeployTemplate and NewDeleteTemplate. Every
 * method opens its own repository from the factory and disposes it before returning. Admin-side
 * overloads forward to the tenant-side ones with the user name "Admin". Members a platform does
 * not support throw NotSupportedException unless overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Management.Models;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms
{
    /// <summary>
    /// What the public-cloud VM providers (Azure, OpenStack) share: a VM is created or deleted by
    /// storing its config and queuing the platform's coded deploy/delete template as a deployment,
    /// which DeploymentService then runs. Members the platform has no call for throw NotSupportedException.
    /// </summary>
    public abstract class PlatformVMConnectionProviderBase : IAdminVirtualMachineManager, ITenantVirtualMachineManager
    {
        /// <summary>
        /// Set from the constructor's last argument and passed to every VirtualMachinesService this
        /// class creates.
        /// </summary>
        protected readonly bool IsAdmin;
        protected readonly IConnectionData ConnectionData;
        protected readonly IVConnectRepositoryFactory VConnectRepoFactory;
        protected readonly IOperationsDBContextFactory OperationsDBFactory;

        protected PlatformVMConnectionProviderBase(IConnectionData connectionData, IVConnectRepositoryFactory vConnectRepoFactory,
            IOperationsDBContextFactory operationsDBFactory, bool isAdmin)
        {
            ConnectionData = connectionData;
            VConnectRepoFactory = vConnectRepoFactory;
            OperationsDBFactory = operationsDBFactory;
            IsAdmin = isAdmin;
        }

        /// <summary>The platform's coded template that creates the VM of this config.</summary>
        protected abstract BaseOperationTemplate NewDeployTemplate(IVMConfigData vmConfig, string userName, string templates, bool isOperationsTemplateJson);

        /// <summary>The platform's coded template that deletes the VM of this config.</summary>
        protected abstract BaseOperationTemplate NewDeleteTemplate(IVMConfigData vmConfig, string userName, string templatesDir);

        public abstract Task<VMInfoOut> GetVirtualMachineByVmUniqueId(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmUniqueId);

        public abstract Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, string userName, VMOperationInput vmOperationInput);

        /// <summary>
        /// A new service is created on every access. It holds no state between calls.
        /// </summary>
        public IVirtualMachinesService VMService => new VirtualMachinesService(VConnectRepoFactory, IsAdmin);

        public IVMConfigData CreateVmConfig(string subscriptionId, string userName, CreateVMConfigInput input, string operationsTemplateJson = null)
        {
            using (var vcRepo = VConnectRepoFactory.Create())
            {
                // The config is created in the same repository that then receives the deployment.
                // Both become visible at the SaveChanges below.
                IVMConfigData vmConfig = VMService.CreateVMConfig(subscriptionId, input, userName, vcRepo);

                // When operations-template JSON is supplied, it replaces the connection's
                // templates directory and the template is told so. An empty string counts as not
                // supplied.
                bool isJson = !string.IsNullOrEmpty(operationsTemplateJson);
                var template = NewDeployTemplate(vmConfig, userName,
                    isJson ? operationsTemplateJson : vcRepo.GetOperationTemplatesDir(vmConfig.ConnectionId, vmConfig.ConnectionType), isJson);
                vcRepo.AddDeployment(new DeploymentData(template.GetDeploymentData()));
                vcRepo.SaveChanges();
                return vmConfig;
            }
        }

        public void DeleteVMConfig(string subscriptionId, string userName, DeleteVMConfigInput input)
        {
            using (var vcRepo = VConnectRepoFactory.Create())
            {
                IVMConfigData vmConfig = vcRepo.GetVMConfig(subscriptionId, input.VmConfigDataId);
                // A missing config or one already Deleted returns quietly without adding a
                // deployment. A second delete request is therefore a no-op once the state is
                // Deleted.
                if (vmConfig == null || vmConfig.CurrentState == ResourceConfigState.Deleted)
                    return;
                vmConfig.UpdatedByUser = userName;
                // Only the desired state changes here. CurrentState is left for the queued delete
                // deployment.
                vmConfig.DesiredState = ResourceConfigState.Deleted;
                var template = NewDeleteTemplate(vmConfig, userName, vcRepo.GetOperationTemplatesDir(vmConfig.ConnectionId, vmConfig.ConnectionType));
                vcRepo.AddDeployment(new DeploymentData(template.GetDeploymentData()));
                vcRepo.SaveChanges();
            }
        }

        /// <summary>
        /// Admin entry point: the subscription comes from the input, and the user is recorded as
        /// "Admin".
        /// </summary>
        public void DeleteVirtualMachine(DeleteVMConfigInput input) => DeleteVMConfig(input.SubscriptionId, "Admin", input);

        public bool IsVMNameInUse(ValidateVMNameInput input) => VMService.IsVMNameInUse(input);

        public async Task<VMInfoOut> GetVirtualMachine(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmName)
        {
            IVMConfigData vmConfig;
            using (var vcRepo = VConnectRepoFactory.Create())
                vmConfig = vcRepo.GetVMConfig(subscriptionId, vmConfigId);
            // Resolves the stored UniqueId and hands it to the platform lookup. A missing config
            // gives null without calling the platform, and the vmName argument takes no part.
            return vmConfig == null ? null : await GetVirtualMachineByVmUniqueId(subscriptionId, resourceGroup, userName, vmConfigId, vmConfig.UniqueId);
        }

        public Task<VMOperationResultOut> VMPowerOperation(VMOperationInput vmOperationInput) => VMPowerOperation(vmOperationInput.SubscriptionId, "Admin", vmOperationInput);

        public string DownloadRDP(string subscriptionId, string userName, DownloadRDPInput input)
        {
            using (var vcRepo = VConnectRepoFactory.Create())
            {
                var runtime = vcRepo.GetVMRuntimeData(input.VMConfigId);
                // A selected IP address wins over the stored runtime address. With neither
                // present, the host is empty.
                string host = !string.IsNullOrEmpty(input.SelectedIpAddress) ? input.SelectedIpAddress : runtime?.IpAddress;
                return string.Format("full address:s:{0}\r\nserver port:i:{1}", host, 3389);
            }
        }

        public string DownloadRDP(DownloadRDPInput input) => DownloadRDP(input.SubscriptionId, "Admin", input);

        public void ResetVirtualMachineState(DeleteVMConfigInput input) => ResetVirtualMachineState(input.SubscriptionId, "Admin", input);

        public Task<VMConfigDataInfo> UpdateVMConfig(UpdateVMConfigInput input) => UpdateVMConfig(input.SubscriptionId, "Admin", input);

        /// <summary>
        /// Everything below throws NotSupportedException unless a platform overrides it. That
        /// includes the tenant UpdateVMConfig and ResetVirtualMachineState that the admin overloads
        /// above forward to.
        /// </summary>
        public virtual ICollection<IDeploymentData> CreateVmDeployments(string subscriptionId, string userName, ICollection<CreateVMConfigInput> inputs) => throw new NotSupportedException();
        public virtual ICollection<IDeploymentData> CreateNetworkDeployments(string subscriptionId, string userName, long resourceTemplateId, ICollection<NetworkInput> inputs) => throw new NotSupportedException();
        public virtual VMNameValidationOut PreValidateVMName(ValidateVMNameInput input) => throw new NotSupportedException();
        public virtual Task<VMConfigDataInfo> UpdateVMConfig(string subscriptionId, string userName, UpdateVMConfigInput input) => throw new NotSupportedException();
        public virtual string GetAwsWindowsVMPassword(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context) => throw new NotSupportedException();
        public virtual string DownloadAwsKeyPair(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context) => throw new NotSupportedException();
        public virtual string DownloadConsoleConnect(string subscriptionId, string userName, VMOperationInput input) => throw new NotSupportedException();
        public virtual CustomCommandResultOut ExecuteVMCustomCommandAsScript(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand) => throw new NotSupportedException();
        public virtual CustomCommandResultOut ExecuteVMCustomCommandAsOperationTemplate(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand) => throw new NotSupportedException();
        public virtual CustomCommandResultOut ExecuteVMCustomCommand(VMCustomCommandInput input) => throw new NotSupportedException();
        public virtual CreateVMOptions GetCreateVMOptions(string subscriptionId, string userName, ISubscriptionConnectionsData subConnection) => throw new NotSupportedException();
        public virtual UpdateVMOptions GetUpdateVMOptions(string subscriptionId, int vmConfigId, string userName) => throw new NotSupportedException();
        public virtual UpdateVMOptions GetUpdateVMOptions() => throw new NotSupportedException();
        public virtual void ResetVirtualMachineState(string subscriptionId, string userName, DeleteVMConfigInput input) => throw new NotSupportedException();
        public virtual byte[] GetScreenShot(string subscriptionId, ScreenshotInput input) => throw new NotSupportedException();
        public virtual List<VMInfoOut> GetHostVirtualMachines(int id, Query gridOptions = null) => throw new NotSupportedException();
        public virtual QueryResult<VMInfoOut> GetVirtualMachines(Query gridOptions, string vmNameFilter, string userAccountFilter, string businessUnitFilter) => throw new NotSupportedException();
    }
}
