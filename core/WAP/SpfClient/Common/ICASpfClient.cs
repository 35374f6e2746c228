/*
 * Declares the SPF operations callers depend on: tenant user roles, job waiting, stamps and
 * clouds, logical and VM networks and subnets, VM creation, lookup, performance, stop and delete,
 * and VM templates. Most members identify stamps, clouds and subscriptions by Guid, but the VM
 * lookup and performance members take strings. Network and VM changes return response objects, and
 * OnException is where errors can be handed over.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;

namespace SelbeLix.WAP.SpfClient.Common
{
    /// <summary>
    /// The SPF (VMM OData) client as the vConnect platform, services and controllers use it;
    /// SpfClientFactory hands out the CASpfClient behind it.
    /// </summary>
    public interface ICASpfClient
    {
        SpfUserRole CreateOrUpdateTenant(Guid stampId, Guid cloudId, Guid subscriptionId, string userName,
            int? vpnConnectionMaximum = null, string newPermissionsCsv = null);
        SpfUserRole GetUserRole(Guid subscriptionId);
        /// <summary>
        /// This is the only asynchronous member; the timeout argument bounds the wait for the job.
        /// </summary>
        Task<SpfJob> GetJobWithWaitToComplete(Guid stampId, Guid subscriptionId, Guid jobId, TimeSpan timeout);
        List<SpfVmCloudStamp> GetSpfVmCloudStamps();
        List<SpfNetworkModel> GetLogicalNetworks(Guid stampId, Guid cloudId);
        /// <summary>
        /// One input model serves both create and update, and isCreateMode chooses between them.
        /// </summary>
        SpfVMNetworkOperationResponse CreateOrUpdateSpfVMNetwork(Guid stampId, Guid subscriptionId, SpfNetworkModel input, bool isCreateMode);
        SpfVMNetworkOperationResponse DeleteSpfVMNetwork(Guid stampId, Guid subscriptionId, Guid spfNetworkId, string tenantUserName);
        List<SpfNetworkModel> GetNetworks(Guid stampId, Guid tenantSubscriptionId, string networkName = null);
        List<SpfNetworkModel> GetPlanNetworks(Guid stampId, Guid cloudId);
        List<SpfSubnetModel> GetSpfVmCloudNetworkSubnets(Guid stampId, Guid cloudId, Guid networkId);
        SpfVmOperationResponse CreateVmFromTemplate(SpfCreateVmFromTemplateInput input);
        IEnumerable<SpfVirtualMachine> GetAllVirtualMachines();
        /// <summary>
        /// This member takes the stamp, subscription and VM ids as strings, while StopVm and
        /// DeleteVm take Guids for the same kinds of id.
        /// </summary>
        SpfVirtualMachine GetVirtualMachineById(string stampId, string subscriptionId, string vmId);
        List<SpfVirtualMachine> GetVirtualMachines(string subscriptionId, string vmName = null);
        List<SpfVirtualMachine> GetAllUserRoleVirtualMachines(string subscriptionId, string vmName = null);
        List<SpfPerformanceData> GetVmPerformanceData(string stampId, string vmId, string timeFrame);
        bool IsAnyVirtualMachineHasNetwork(Guid stampId, Guid spfNetworkId);
        SpfVmOperationResponse StopVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string tenantUserName);
        SpfVmOperationResponse DeleteVm(Guid stampId, Guid subscriptionId, Guid virtualMachineId, string userName);
        /// <summary>
        /// cloudId is nullable, so a call may leave the cloud out.
        /// </summary>
        List<SpfVmCloudVmTemplate> GetVmTemplates(Guid stampId, Guid? cloudId);
        /// <summary>
        /// It returns nothing, so a missing stamp or cloud can only be reported through an
        /// exception or a side effect.
        /// </summary>
        void IsVmmStampAndCloudExists(Guid stampId, Guid cloudId);
        void OnException(Exception ex);
    }
}
