/*
 * Runs disk operations on a virtual machine for vCenter, Azure, SPF VM cloud and AWS, and keeps
 * the stored list of that machine's runtime disk devices in step with the outcome. Each public
 * method checks the platform's license feature and opens one repository for the whole request. It
 * then loads the VM configuration by subscription and config id, hands the operation to the
 * platform's provider, and records the result through DeleteOrAddVMRuntimeDevice. Only the vCenter
 * and Azure paths run the subscription quota check before the provider call.
 */
using System;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Operations;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Aws;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// The admin flag given to the base class is read back through IsAdmin and decides whether
    /// quota limits apply.
    /// </summary>
    public class VirtualMachineDisksService : AbstractService
    {
        private readonly IVConnectRepositoryFactory _repositoryFactory;

        public VirtualMachineDisksService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin) : base(isAdmin)
        {
            _repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// The order is license, quota, then config load, so an over-quota request fails before the
        /// provider touches the VM. The result is always IsSuccess true, and failures reach the
        /// caller as exceptions.
        /// </summary>
        public async Task<OperationResultOut> VCenterVMDiskOperation(string subscriptionId, VCenterVMDiskOperationInput input)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.ProductFeatures[ConnectionTypeEnum.VCenter]);
            var operations = new VSphereOperationsService(_repositoryFactory, false);
            using (var repository = _repositoryFactory.Create())
            {
                QuotaCheckVMdiskOperation(repository, subscriptionId, input);
                var vmConfig = repository.GetVMConfig(subscriptionId, input.VMConfigId);
                var result = await operations.VMDiskOperation(subscriptionId, input, repository);
                // This runs only after the provider call completes, so a provider that throws
                // leaves the stored device list unchanged.
                DeleteOrAddVMRuntimeDevice(repository, vmConfig.Id, result, input);
            }

            return new OperationResultOut
            {
                IsSuccess = true
            };
        }

        public async Task<OperationResultOut> AzureVMDiskOperation(string subscriptionId, AzureVMDiskOperationInput input)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.ProductFeatures[ConnectionTypeEnum.Azure]);
            using (var repository = _repositoryFactory.Create())
            {
                QuotaCheckVMdiskOperation(repository, subscriptionId, input);
                var vmConfig = repository.GetVMConfig(subscriptionId, input.VMConfigId);
                // The platform connection comes from the stored VM configuration's ConnectionId,
                // not from the input.
                var connection = repository.GetPlatformConnection(vmConfig.ConnectionId);
                var result = await new AzureConnectionProvider(connection, _repositoryFactory, _repositoryFactory, false).VMDiskOperation(subscriptionId, input, connection, vmConfig);
                DeleteOrAddVMRuntimeDevice(repository, vmConfig.Id, result, input);
            }

            return new OperationResultOut
            {
                IsSuccess = true
            };
        }

        public async Task<OperationResultOut> SpfVMDiskOperation(string subscriptionId, SpfVMDiskOperationInput input, string userName)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.ProductFeatures[ConnectionTypeEnum.SpfVmCloud]);
            using (var repository = _repositoryFactory.Create())
            {
                // No quota check runs here, and the caller's userName is passed on to the
                // provider.
                var vmConfig = repository.GetVMConfig(subscriptionId, input.VMConfigId);
                var connection = repository.GetPlatformConnection(vmConfig.ConnectionId);
                var result = await new SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud.SpfVmCloudConnectionProvider(
                    connection, 
                    _repositoryFactory, 
                    _repositoryFactory, false).VMDiskOperation(subscriptionId, input, userName, connection, vmConfig);
                DeleteOrAddVMRuntimeDevice(repository, vmConfig.Id, result, input);
            }

            return new OperationResultOut
            {
                IsSuccess = true
            };
        }

        public async Task<OperationResultOut> AwsVMDiskOperation(string subscriptionId, AwsVMDiskOperationInput input)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.ProductFeatures[ConnectionTypeEnum.Aws]);
            using (var repository = _repositoryFactory.Create())
            {
                // No quota check runs for AWS. The provider receives the connection found through
                // the VM config.
                var vmConfig = repository.GetVMConfig(subscriptionId, input.VMConfigId);
                var connection = repository.GetPlatformConnection(vmConfig.ConnectionId);
                var result = await new AwsConnectionProvider(connection, _repositoryFactory, _repositoryFactory, false).VMDiskOperation(subscriptionId, input, connection, vmConfig);
                DeleteOrAddVMRuntimeDevice(repository, vmConfig.Id, result, input);
            }

            return new OperationResultOut
            {
                IsSuccess = true
            };
        }

        /// <summary>
        /// Throws a SelbeLixOpError naming the disk operation and the limit message when a
        /// non-admin request would exceed the subscription quota.
        /// </summary>
        private void QuotaCheckVMdiskOperation(IVConnectRepository repository, string subscribtionid, VMDiskOperationInput input)
        {
            var subscrptionDataUsage = repository.GetSubscriptionQuotaUsage(subscribtionid);

            string errorMessage;
            // Admins skip the check entirely. Only the requested DiskSize is passed, with zero for
            // the three leading amounts. If IsWithinLimits returns false for that size, the thrown
            // message combines input.DiskOperation with the limit text it returned.
            if (!IsAdmin && !subscrptionDataUsage.IsWithinLimits(0, 0, 0, input.DiskSize, out errorMessage))
            {
                throw new SelbeLixOpError(string.Format(ServiceErrors.DataUsage, input.DiskOperation, errorMessage));
            }
        }

        private void DeleteOrAddVMRuntimeDevice(IVConnectRepository repository, int vmConfigId, VMDiskOperationResult result, VMDiskOperationInput input)
        {
            // The comparison is exact and case-sensitive, so any other value, including "Delete",
            // takes the add-or-update branch.
            if (input.DiskOperation == "delete")
            {
                var diskData = repository.GetVMRuntimeDeviceData(vmConfigId, input.DiskName, "disk");
                // A delete for a disk with no stored record returns without error, so repeating a
                // delete changes nothing.
                if (diskData == null)
                {
                    return;
                }

                // The record is found by the input's DiskName and the "disk" device type, and the
                // removal is saved at once.
                repository.VMRuntimeDevices.Remove(diskData);
                repository.SaveChanges();
            }
            else
            {
                // The add branch takes the name and size from the provider's result rather than
                // the input, so the record holds what the platform reported.
                var vmRunTimeDevice = new VMRuntimeDevicesData
                {
                    VMConfigDataId = vmConfigId,
                    DeviceName = result.DiskName,
                    DeviceType = "disk",
                };
                // The capacity is stored as a custom property under the key "Disk.Capacity.GB".
                vmRunTimeDevice.SetCustomProperty("Disk.Capacity.GB", result.DiskSizeGB);
                repository.AddOrUpdateVMRuntimeDevices(vmRunTimeDevice);
            }
        }
    }
}
