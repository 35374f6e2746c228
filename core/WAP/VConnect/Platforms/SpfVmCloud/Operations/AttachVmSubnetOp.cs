/*
 * Attaches a named subnet of a named virtual network to a tenant VM by running a script on the
 * server given at construction, then turns the script's outcome into an OperationResult. Execute
 * loads the VM's config record through a repository context, runs the script and waits for it to
 * finish. On success it hands the parsed details to one of two result builders, chosen by whether
 * the connection has SDN configured. The SDN builder also writes the returned public IP address
 * onto the VM record and saves it through the same context, so it must run before Execute's using
 * block disposes that context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.ScriptExtensions.SpfVmCloud.Objects;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    public class AttachVmSubnetOp : SpfVmCloudVmOperationBase
    {
        public string NetworkName1 { get; set; }
        public string SubnetName1 { get; set; }
        /// <summary>
        /// Server the attach script runs against; it is set only from the constructor argument.
        /// </summary>
        public ScriptServerInfo SpfServerInfo { get; set; }
        /// <summary>
        /// Filled by Execute from the loaded VM config's UniqueId before the script command is
        /// built.
        /// </summary>
        public string VmId { get; set; }

        public AttachVmSubnetOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters, ScriptServerInfo spfServerInfo, string scriptsBaseDir)
            : base(repository, inputParameters)
        {
            SpfServerInfo = spfServerInfo;
        }

        public override OperationResult Execute()
        {
            using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
            {
                IVMConfigData vm = null;
                try
                {
                    vm = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    VmId = vm.UniqueId;
                  
                    // Blocks until the queued script finishes; no timeout is passed, so the task
                    // keeps its own OperationTimeout.
                    ExecutionTaskResult result = SpfVmScriptExecutionHelper.ExecuteScriptOperation<AttachVmSubnetResult>(
                        new OnAttachVmSubnet(NetworkName1,
                                             SubnetName1,
                                             VmId,
                                             SubscriptionId,
                                             Connection),
                        SpfServerInfo);

                    // The raw JSON result is kept so it can travel with both the failure result
                    // and the success result.
                    JsonParameters jsonResult = result?.GetResult<JsonParameters>();
                    if (!result.IsSuccess)
                    {
                        string info = $"Error occured while attaching '{SubnetName1}' VM subnets to '{NetworkName1}' virtual network. Message : {result?.Message}";
                        EventLogLogger.LogError(info);
                        return OperationResult.GetCompletedWithErrorAndResult(info, errorDetails: result?.Exception, result: jsonResult);
                    }

                    AttachVmSubnetResultDetails subnetResult = result.GetResult<AttachVmSubnetResult>().Details;

                    // The connection's SDN flag picks the builder, and only the SDN path writes to
                    // the database.
                    if (!Connection.IsSDNConfigured)
                    {
                        return UpdateResultForNonSDNConnection(result, jsonResult, subnetResult, vm);
                    }
                    else
                    {
                        return UpdateResultForSDNConnection(result, jsonResult, subnetResult, context, vm);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from loading the VM, running the script or building either result
                    // all end here, so Execute reports them as an error result instead of
                    // throwing.
                    string info = $"Error occured while attaching '{SubnetName1}' VM subnets to '{NetworkName1}' virtual network. Message : {e.Message}";
                    EventLogLogger.LogError(info);
                    return OperationResult.GetCompletedWithError(info, e.Message);
                }
            }
        }

        /// <summary>
        /// Update the result based on non-SDN
        /// </summary>
        public OperationResult UpdateResultForNonSDNConnection(ExecutionTaskResult result, JsonParameters jsonResult, AttachVmSubnetResultDetails subnetResult, IVMConfigData v)
        {
            string message;
            // A successful script with no details still counts as success; only the message loses
            // the subnet name.
            if (subnetResult == null)
            {
                message = $"Operation Message: {result?.Message}";
            }
            else
            {
                message = $"'{subnetResult?.SubnetName}' subnet attached to '{NetworkName1}' virtual network successfully. Operation Message: {result?.Message}";
            }


            return OperationResult.GetSuccessWithResult(message, jsonResult);
        }

        /// <summary>
        /// Update result based on SDN
        /// </summary>
        public OperationResult UpdateResultForSDNConnection(ExecutionTaskResult result, JsonParameters jsonResult, AttachVmSubnetResultDetails subnetResult, IVConnectOpsProviderRepository context, IVMConfigData v)
        {
            string subnetResultContent = subnetResult?.CustomProperties;
            // A missing or empty CustomProperties string turns an otherwise successful attach into
            // an error result, because no public IP can be read from it.
            if (string.IsNullOrEmpty(subnetResultContent))
            {
                string errorMessage = $"Error occured while fetching PublicIpAdress.";
                EventLogLogger.LogError(errorMessage);
                return OperationResult.GetCompletedWithErrorAndResult(errorMessage, result?.Exception, jsonResult);
            }

            var kvp = JsonObject.GetObject<Dictionary<string, string>>(subnetResultContent);
            // The key match is exact and case-sensitive; if PublicIpAddress is absent,
            // FirstOrDefault yields a default pair whose Value is null, and that null is what gets
            // stored.
            var ipAddress = kvp.FirstOrDefault(c => c.Key.Equals("PublicIpAddress")).Value;

            v.SetCustomProperty("PublicIpAddress", ipAddress);
            // Persists the new custom property through the context that Execute opened and still
            // owns.
            context.SaveChanges();
            return OperationResult.GetSuccessWithResult($"'{subnetResult?.SubnetName}' subnet attached to '{NetworkName1}' virtual network and NAT Rule configured sucessfully. Operation Message: {result?.Message}", jsonResult);
        }
    }
}
