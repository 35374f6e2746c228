/*
 * Implements the SPF/VMM cloud provider's VM operations for admins and tenants. Most members pass
 * straight to a VirtualMachinesService built on each access. Creation builds the VM config in one
 * repository context and its DeploySpfVmTemplate deployment in a second; deletion marks the config
 * and queues DeleteSpfVmTemplate in a single context. Remote desktop files come from _spfClient,
 * and the admin overloads forward to the tenant ones with the user name "administrator".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Management.Models;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud
{
    /// <summary>
    /// The admin and tenant VM manager members: VM configs and their deployments go through the
    /// common VM service, creation and deletion run the SPF coded templates (DeploySpfVmTemplate,
    /// DeleteSpfVmTemplate) through the deployment service.
    /// </summary>
    public partial class SpfVmCloudConnectionProvider : IAdminVirtualMachineManager, ITenantVirtualMachineManager
    {
        /// <summary>
        /// Expression-bodied, so each access builds a new service with the current IsAdmin value.
        /// The public CreateVmConfig therefore gets two separate instances, and no service keeps
        /// state between calls.
        /// </summary>
        public IVirtualMachinesService VMService => new VirtualMachinesService(_vConnectRepoFactory, IsAdmin);

        public IVMConfigData CreateVmConfig(string subscriptionId, string userName, CreateVMConfigInput input, string operationsTemplateJson = null)
        {
            IVMConfigData vmConfig;
            using (var context = _vConnectRepoFactory.Create())
            {
                // The call log records the name as requested, before FinalizeAndGetVMName rewrites
                // input.VMName.
                new CallLogsRepository((VConnectDataContext)context).AddCallLog(subscriptionId, userName, "CreateVM", input.VMName);
                input.VMName = VMService.FinalizeAndGetVMName(subscriptionId, input, context);
                vmConfig = CreateVmConfig(context, subscriptionId, input, userName);
                // In demo mode the config is returned as Created and no deployment is queued.
                if (Utils.IsDemoMode)
                {
                    vmConfig.CurrentState = ResourceConfigState.Created;
                    return vmConfig;
                }
            }

            using (var context = _vConnectRepoFactory.Create())
            {
                // A non-empty JSON template wins; otherwise the connection's operation templates
                // directory is passed, and isJson tells DeploySpfVmTemplate which of the two it
                // received.
                bool isJson = !string.IsNullOrEmpty(operationsTemplateJson);
                AddVmDeployment(userName, vmConfig, isJson ? operationsTemplateJson : context.GetOperationTemplatesDir(vmConfig.ConnectionId, ConnectionTypeEnum.SpfVmCloud),
                    isJson, context, (IOperationsDBContext)context);
                // AddVmDeployment only adds the deployment; this SaveChanges stores it.
                context.SaveChanges();
            }
            return vmConfig;
        }

        public ICollection<IDeploymentData> CreateVmDeployments(string subscriptionId, string userName, ICollection<CreateVMConfigInput> inputs)
        {
            // The private CreateVmConfig overload and AddVmDeployment are passed as delegates, so
            // VMService builds each config and its deployment with the same code as the single-VM
            // path.
            return VMService.CreateVmDeployments(new CreateVmDeploymentsParams(subscriptionId, userName, inputs, CreateVmConfig, AddVmDeployment));
        }

        public ICollection<IDeploymentData> CreateNetworkDeployments(string subscriptionId, string userName, long resourceTemplateId, ICollection<NetworkInput> inputs)
        {
            throw new NotImplementedException();
        }

        private IVMConfigData CreateVmConfig(IVConnectRepository context, string subscriptionId, CreateVMConfigInput input, string currentUserName)
        {
            return VMService.CreateVMConfig(subscriptionId, input, currentUserName, context);
        }

        private static IDeploymentData AddVmDeployment(string userName, IVMConfigData vmConfig, string opTemplate, bool isOperationsTemplateJson,
            IVConnectRepository vConnectRepository, IOperationsDBContext operationsDbContext)
        {
            // VMTemplateId.Value throws InvalidOperationException when the config has no template
            // id, so no deployment is queued for such a config. The two forms differ only in the
            // trailing true, which marks opTemplate as JSON.
            var template = isOperationsTemplateJson
                ? new DeploySpfVmTemplate(vmConfig.VMName, vmConfig.VMTemplateId.Value, vmConfig.ConnectionId, vmConfig.Id, vmConfig.SubscriptionId, userName, opTemplate, true)
                : new DeploySpfVmTemplate(vmConfig.VMName, vmConfig.VMTemplateId.Value, vmConfig.ConnectionId, vmConfig.Id, vmConfig.SubscriptionId, userName, opTemplate);
            // Wraps the template's deployment data in a new DeploymentData and adds it to the set;
            // the caller saves.
            return operationsDbContext.Deployments.Add(new DeploymentData(template.GetDeploymentData()));
        }

        public bool IsVMNameInUse(ValidateVMNameInput input)
        {
            return VMService.IsVMNameInUse(input);
        }

        public VMNameValidationOut PreValidateVMName(ValidateVMNameInput input)
        {
            // The context lives only for the validation call and is disposed on return.
            using (var context = _vConnectRepoFactory.Create())
            {
                return VMService.PreValidateVMName(input, context);
            }
        }

        public Task<VMConfigDataInfo> UpdateVMConfig(string subscriptionId, string userName, UpdateVMConfigInput input)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                ICallLogData logData = new CallLogsRepository((VConnectDataContext)context).AddCallLog(subscriptionId, userName, "ReconfigureVM", input.NewVMName);
                // The update runs synchronously, so the returned Task is already complete. The
                // call log carries the new VM name.
                return Task.FromResult(VMService.UpdateVMConfig(subscriptionId, input, logData));
            }
        }

        /// <summary>
        /// Marks the VM for deletion and queues the SPF delete template; a tenant needs the DeleteVM
        /// permission.
        /// </summary>
        public void DeleteVMConfig(string subscriptionId, string userName, DeleteVMConfigInput input)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                // First throws InvalidOperationException when the subscription has no config with
                // that id, so a wrong id never reaches the permission check.
                var vmConfig = context.VMConfigDatas.First(v => v.SubscriptionId == subscriptionId && v.Id == input.VmConfigDataId);
                new CallLogsRepository((VConnectDataContext)context).AddCallLog(subscriptionId, userName, "DeleteVM", vmConfig.VMName);
                // Admins skip the DeleteVM permission check; tenants are checked after the call
                // log has been added.
                if (!IsAdmin)
                    SubscriptionPermissionsHelper.CheckOperationPermission(context, subscriptionId, "DeleteVM");
                // Demo mode, or a config that is already Deleted, returns before any state change
                // or SaveChanges.
                if (Utils.IsDemoMode || vmConfig.CurrentState == ResourceConfigState.Deleted)
                    return;

                vmConfig.UpdatedByUser = userName;
                // These fields are saved together with the delete deployment at the SaveChanges
                // below, not before it.
                vmConfig.OperationStatus = ResourceConfigOperationStatus.PowerOffAndDeleteVMInProgress;
                vmConfig.DesiredState = ResourceConfigState.Deleted;
                // Unlike the deploy path, a missing template id becomes 0 here instead of
                // throwing.
                var template = new DeleteSpfVmTemplate(vmConfig.VMName, vmConfig.VMTemplateId ?? 0, vmConfig.ConnectionId, vmConfig.Id, subscriptionId, userName,
                    context.GetOperationTemplatesDir(vmConfig.ConnectionId, ConnectionTypeEnum.SpfVmCloud));
                context.Deployments.Add(new DeploymentData(template.GetDeploymentData()));
                // One SaveChanges stores the new state and the delete deployment together.
                context.SaveChanges();
            }
        }

        public string DownloadRDP(string subscriptionId, string userName, DownloadRDPInput input)
        {
            // The RDP file for the chosen IP address comes from _spfClient as bytes and is
            // returned decoded as UTF-8 text.
            return Encoding.UTF8.GetString(_spfClient.GetRdpFileForDesktopConnect(input.SelectedIpAddress));
        }

        public string DownloadConsoleConnect(string subscriptionId, string userName, VMOperationInput input)
        {
            using (var context = _vConnectRepoFactory.Create())
            {
                IVMConfigData vmConfig = context.GetVMConfig(subscriptionId, input.VMConfigId);
                // Guid.Parse throws FormatException when the subscription id or the config's
                // UniqueId isn't a GUID string.
                return Encoding.UTF8.GetString(_spfClient.GetRdpFileForConsoleConnect(_connection.StampId(), Guid.Parse(subscriptionId), Guid.Parse(vmConfig.UniqueId), vmConfig.VMName));
            }
        }

        public string GetAwsWindowsVMPassword(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context)
        {
            // SPF VMs have no AWS password or key pair, so both AWS members always throw
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public string DownloadAwsKeyPair(string subscriptionId, IVMConfigData vmConfig, int connectionId, IVConnectRepository context)
        {
            throw new NotSupportedException();
        }

        public CustomCommandResultOut ExecuteVMCustomCommandAsScript(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand)
        {
            throw new NotImplementedException();
        }

        public CustomCommandResultOut ExecuteVMCustomCommandAsOperationTemplate(string subscriptionId, string userName, VMCustomCommandInput input, IResourceCommandData customCommand)
        {
            throw new NotImplementedException();
        }

        public CreateVMOptions GetCreateVMOptions(string subscriptionId, string userName, ISubscriptionConnectionsData subConnection)
        {
            return VMService.GetCreateVMOptions(subscriptionId, subConnection);
        }

        public UpdateVMOptions GetUpdateVMOptions(string subscriptionId, int vmConfigId, string userName)
        {
            // The options are built from VMService's compute instances and the subscription's
            // resource groups.
            return new UpdateVMOptions { ComputeInstances = VMService.GetComputeInstances(), ResourceGroups = VMService.GetSubscriptionResourceGroups(subscriptionId) };
        }

        public void ResetVirtualMachineState(string subscriptionId, string userName, DeleteVMConfigInput input)
        {
            VMService.ResetVMConfigState(subscriptionId, input);
        }

        public byte[] GetScreenShot(string subscriptionId, ScreenshotInput input)
        {
            throw new NotImplementedException();
        }

        public void DeleteVirtualMachine(DeleteVMConfigInput input)
        {
            // The admin overloads use the fixed user name "administrator" for the call log and
            // UpdatedByUser; the permission check still depends on IsAdmin, not on this name.
            DeleteVMConfig(input.SubscriptionId, "administrator", input);
        }

        public string DownloadRDP(DownloadRDPInput input)
        {
            return DownloadRDP(input.SubscriptionId, "administrator", input);
        }

        public CustomCommandResultOut ExecuteVMCustomCommand(VMCustomCommandInput input)
        {
            throw new NotImplementedException();
        }

        public List<VMInfoOut> GetHostVirtualMachines(int id, Query gridOptions = null)
        {
            throw new NotImplementedException();
        }

        public UpdateVMOptions GetUpdateVMOptions()
        {
            throw new NotImplementedException();
        }

        public Task<VMConfigDataInfo> UpdateVMConfig(UpdateVMConfigInput input)
        {
            return UpdateVMConfig(input.SubscriptionId, "administrator", input);
        }

        public QueryResult<VMInfoOut> GetVirtualMachines(Query gridOptions, string vmNameFilter, string userAccountFilter, string businessUnitFilter)
        {
            throw new NotImplementedException();
        }

        public void ResetVirtualMachineState(DeleteVMConfigInput input)
        {
            ResetVirtualMachineState(input.SubscriptionId, "administrator", input);
        }
    }
}
