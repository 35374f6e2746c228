/*
 * Carries out a VM-operation policy on the virtual machines of the policy's connection.
 * ExecuteVMOperation opens one repository and reads the operation type and name from the policy's
 * setting JSON. For each VM on that connection that is not being configured, it hands the
 * operation to SetVirtualMachineOperation. That method builds a VMOperationInput and sends it
 * through vSphere for vCenter connections, or through a provider that GetConnectionManager picks
 * for Azure, SpfVmCloud, AWS and OpenStack. A failed result is logged and the loop moves on, but
 * thrown exceptions are not caught here.
 */
using System;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Policies;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.Tasks.Policies
{
    partial class VMOperationPolicyExecutor
    {
        public static void ExecuteVMOperation(ConnectionPolicyData policyDetail, IVConnectRepositoryFactory repositoryFactory)
        {
            using (var repository = repositoryFactory.Create())
            {
                var connectionId = policyDetail.Connection.ConnectionId;

                var vmOperationPolicySettingInfo = JsonConvert.DeserializeObject<VMOperationPolicySettingInfo>(policyDetail.SettingJson);

                var policyType = vmOperationPolicySettingInfo.Type;

                // The enum values are compared as integers, so VMs whose CurrentState is
                // Configuring are skipped. The policy type is the same for every VM, so when it is
                // not VMOperationEnabledTag the loop visits the VMs without acting on any of them.
                foreach (var vm in repository.VMConfigDatas.Where(vm => vm.ConnectionId == connectionId &&  (int)vm.CurrentState != (int)ResourceConfigState.Configuring))
                {
                    if (policyType == VMOperationEnabledTag)
                    {
                        SetVirtualMachineOperation(repositoryFactory, vm, repository, vmOperationPolicySettingInfo.OperationName,
                            policyDetail.Name);
                    }
                }
            }
        }

        private static void SetVirtualMachineOperation(IVConnectRepositoryFactory repositoryFactory, IVMConfigData vm, IVConnectRepository repository, string operationName, string policyName)
        {
            // Single throws when no connection, or more than one, has the VM's ConnectionId; that
            // exception leaves ExecuteVMOperation, and the remaining VMs are not processed.
            var connectionDetail = repository.PlatformConnections
                    .Single(x => x.ConnectionId == vm.ConnectionId);

            var vmOperationInput = new VMOperationInput
            {
                SubscriptionId = vm.SubscriptionId,
                VMConfigId = vm.Id,
                VMName = vm.VMName,
                Operation = operationName
            };

            var vmResult = SetVirtualMachineOperation(repositoryFactory, vm, repository, connectionDetail, vmOperationInput);

            // Only the result flag is checked; a failure is logged with the VM name, the policy
            // name and the returned message, and processing continues with the next VM.
            if (!vmResult.IsSuccess)
            {
                EventLogLogger.LogError(
                    $"{vm.VMName} fails to perform {policyName} operations with error: {vmResult.Message}");
            }
        }

        private static VMOperationResultOut SetVirtualMachineOperation(IVConnectRepositoryFactory repositoryFactory, IVMConfigData vm, IVConnectRepository repository, PlatformConnectionData connectionData, VMOperationInput vmOperationInput)
        {
            // vCenter connections bypass GetConnectionManager, which has no case for them, and go
            // to a VSphereOperationsService whose call returns its result directly.
            if (vm.ConnectionType == ConnectionTypeEnum.VCenter)
            {
                var connectionManager = new VSphereOperationsService(repositoryFactory, true);
                return connectionManager.VMPowerOperation(vm.SubscriptionId, "VirtualMachingManagement", vmOperationInput);
            }

            var provider = GetConnectionManager(repositoryFactory, connectionData, vm.ConnectionType);
            // Result blocks until the provider's asynchronous call finishes; an exception from
            // that call surfaces wrapped in an AggregateException.
            return provider.VMPowerOperation(vm.SubscriptionId, "VirtualMachingManagement", vmOperationInput).Result;
        }

        /// <summary>
        /// Maps a connection type to its provider and builds each one with forCafe set to false;
        /// any unlisted type, including VCenter, throws NotSupportedException carrying the type
        /// name.
        /// </summary>
        public static ITenantVirtualMachineManager GetConnectionManager(IVConnectRepositoryFactory repositoryFactory, PlatformConnectionData connectionData, ConnectionTypeEnum connectionTypeId)
        {
            switch (connectionTypeId)
            {
                case ConnectionTypeEnum.Azure:
                    return GetAzureConnectionProvider(repositoryFactory, connectionData, false);
                case ConnectionTypeEnum.SpfVmCloud:
                    return GetSpfVmCloudConnectionProvider(repositoryFactory, connectionData, false);
                case ConnectionTypeEnum.Aws:
                    return GetAwsConnectionProvider(repositoryFactory, connectionData, false);
                case ConnectionTypeEnum.OpenStack:
                    return GetOpenstackConnectionProvider(repositoryFactory, connectionData, false);
                default:
                    throw new NotSupportedException(connectionTypeId.ToString());
            }
        }

        /// <summary>
        /// Each of these factory helpers passes the same repository factory for both of the
        /// provider's factory parameters and forwards forCafe, which defaults to false.
        /// </summary>
        public static SpfVmCloudConnectionProvider GetSpfVmCloudConnectionProvider(IVConnectRepositoryFactory ctxFactory, PlatformConnectionData connectioninfo, bool forCafe = false)
        {
            return new SpfVmCloudConnectionProvider(connectioninfo, ctxFactory, ctxFactory, forCafe);
        }

        public static AzureConnectionProvider GetAzureConnectionProvider(IVConnectRepositoryFactory ctxFactory, PlatformConnectionData connectioninfo, bool forCafe = false)
        {
            return new AzureConnectionProvider(connectioninfo, ctxFactory, ctxFactory, forCafe);
        }

        public static AwsConnectionProvider GetAwsConnectionProvider(IVConnectRepositoryFactory ctxFactory, PlatformConnectionData connectioninfo, bool forCafe = false)
        {
            return new AwsConnectionProvider(connectioninfo, ctxFactory, ctxFactory, forCafe);
        }

        public static OpenStackVMConnectionProvider GetOpenstackConnectionProvider(IVConnectRepositoryFactory ctxFactory, PlatformConnectionData connectioninfo, bool forCafe = false)
        {
            return new OpenStackVMConnectionProvider(connectioninfo, ctxFactory, ctxFactory, forCafe);
        }
    }
}
