using SelbeLix.License;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure.Management.Compute.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;

namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    /// <summary>
    /// Force-deletes an Azure VM through ARM and then removes its database record, reporting the
    /// outcome through the long-running job registry.
    /// </summary>
    internal class AzureForceDeleteVMLongRunningJob : LongRunningJobBase
    {
        private readonly IVMConfigData _data;
        private readonly IVConnectOpsProviderRepository _opsRepo;
        private readonly ArmHelper _helper;
        private readonly string _resourceGrp;
        private readonly DeleteVMConfigInput _input;
        public AzureForceDeleteVMLongRunningJob(IVConnectRepositoryFactory repoFactory, string theJobId, IVMConfigData vmConfigData,
            IVConnectOpsProviderRepository opsRepo, ArmHelper helper, DeleteVMConfigInput input, string resourceGrp)
            : base(repoFactory, theJobId, theJobId)
        {
            _data = vmConfigData;
            _opsRepo = opsRepo;
            _helper = helper;
            _resourceGrp = resourceGrp;
            _input = input;
        }

        /// <summary>
        /// Runs as async void, so nothing thrown may leave it: the job status is set only by the
        /// explicit JobFailed or JobSucceeded calls below, a throw included.
        /// </summary>
        protected override async void Execute()
        {
            // Reads the resource group from the VM's stored custom properties; the resourceGrp
            // passed to the constructor is never used here.
            var resourceGroup = _data.GetCustomProperty("AZresourceGroup");
            if (string.IsNullOrEmpty(resourceGroup))
            {
                var message = $"Failed to delete because the ResourceGroup information for VM({_data.VMName}) couldn't be found in our database. Check the old Delete Job to see if it completed or failed successfully, otherwise contact your Support Team.";
                LongRunningJobBase.LongRunningJobs.JobFailed(JobId, message);
                return;
            }

            try
            {
                // Only a success status code moves on to the database delete; any other status fails
                // the job.
                var result = await _helper.VirtualMachineOp(resourceGroup, _data.VMName, "DELETE");

                if (result.Response.IsSuccessStatusCode)
                {
                    // delete the record from the DB
                    var opResult = DeleteArmVMOp.DeleteAzureVM(_data, _opsRepo, _helper, resourceGroup);
                    // At this point the Azure VM is already gone, so a failure here leaves a database
                    // record with no backing VM.
                    if (!opResult.IsCompletedSuccessfully)
                    {
                        var message = $"Failed to wipe out this VM: {opResult.ResultMessage}. The VM in Azure was deleted, but not from our database.";
                        LongRunningJobBase.LongRunningJobs.JobFailed(JobId, message);
                    }
                    else
                        LongRunningJobBase.LongRunningJobs.JobSucceeded(JobId, "The backend and database were deleted.");
                }
                else
                    LongRunningJobBase.LongRunningJobs.JobFailed(JobId, $"Failed to delete VM({_data.VMName}) in Azure. Status Code:{result.Response.StatusCode}. Reason:{result.Response.ReasonPhrase}.");
            }
            catch (Exception ex)
            {
                // A delete call or database delete that throws (a timeout, a refused sign-in) must
                // not escape this async void method; it fails the job instead.
                LongRunningJobBase.LongRunningJobs.JobFailed(JobId, $"Failed to delete VM({_data.VMName}). Reason:{ex.Message}");
            }
        }
    }
}
