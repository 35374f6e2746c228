/*
 * Two Azure operations share the base class's Arm helper and repository factory, and both block on
 * async calls with .Result. GeneralArmTemplateDeploymentOp fills a template's parameters from
 * InputParameters and submits the deployment. It then polls the deployment, adding the text of any
 * failed steps. DeleteArmVMOp reads a VM config record and fetches that VM from Azure. If Azure
 * reports the VM not found, the record is marked deleted at once; otherwise the VM is deleted
 * first. Both success paths end in MarkVmAsDeletedAndCallPostDelete, which updates the record,
 * writes a call log and closes open usage records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.Common;
using System.Dynamic;
using Microsoft.Azure.Management.Resources.Models;
using System.Security.Authentication;
using System.Net;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.Azure.Storage.DataMovement;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using Microsoft.Azure.Management.Sql;
using Microsoft.Rest.Azure;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class GeneralArmTemplateDeploymentOp : AbstractAzureOperation
    {

        public string ResourceGroupName { get; set; }
        public string ArmTemplateJson { get; set; }
        public string DeploymentName { get; set; }
        public override string OpDescription
        {
            get { return "GeneralArmTemplateDeploymentOp"; }
        }

        public GeneralArmTemplateDeploymentOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }


        public override OperationResult Execute()
        {

            using (this.RepositoryFactory.Create())
            {
                try
                {

                    // Parameters are built before submitting, so a template that cannot be parsed
                    // or a value that cannot be converted fails here and goes to the catch below.
                    var paramsJson = this.GetParametersJson(this.ArmTemplateJson);

                    EventLogLogger.LogInfo("Deploying Arm Template. {0} TEMPLATE: {0}{1}{0}", Environment.NewLine, this.ArmTemplateJson);

                    // .Result blocks until the call finishes; a failure in the task is rethrown
                    // here, usually wrapped in an AggregateException.
                    var response = this.Arm.CreateTemplateDeploymentJson(this.ArmTemplateJson, paramsJson, this.ResourceGroupName, this.DeploymentName).Result;

                    // If the response had no Deployment, this dereference would throw and the
                    // catch would still turn it into a retryable error.
                    string msg = string.Format("{0} RequestIDd:{1},Status:{2},DeploymentId:{3},DeploymentName:{4}", "Successfully submited deployment", response.RequestId, response.StatusCode, response.Deployment.Id, response.Deployment.Name);
                    EventLogLogger.LogInfo("Status: Deployed Arm Template.: {0}{1}", Environment.NewLine, msg);
                    return this.GetOpResult(response);
                }
                catch (Exception ex)
                {
                    // Every failure in Execute, whatever its cause, is reported as retryable
                    // rather than final.
                    return OperationResult.GetRetryableError("Exception: " + ex.Message, ex.ToString());
                }
            }
        }


        /// <summary>
        /// Reads the parameter definitions from the template and overwrites DefaultValue only for
        /// parameters whose name is a key in InputParameters, converting the string by the
        /// parameter's declared type. For example, if the template declares vmSize and adminUser
        /// and InputParameters holds only vmSize, only vmSize changes and adminUser keeps its
        /// template default.
        /// </summary>
        protected string GetParametersJson(string templateJson)
        {

            var parDictionary = AzureVmTemplateParamDefHelper.GetParameters(Template.LoadFromJson(templateJson));
            foreach (var item in parDictionary)
            {
                if (InputParameters.ContainsKey(item.Key))
                {
                    item.Value.DefaultValue = AzureVmTemplateParamDefHelper.GetParamValueFromString(item.Value.Type, InputParameters[item.Key]);
                }
            }
            return AzureVmTemplateParamDefHelper.GetArmDeploymentParametersBareJson(parDictionary);

        }

        /// <summary>
        /// asyncState is the JSON of an ArmDeploymentAsyncResult and supplies the deployment name.
        /// The resource group comes from this instance's ResourceGroupName, so that property must
        /// be set on the polling instance as well.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            using (this.RepositoryFactory.Create())
            {
                try
                {

                    var depInfo = new JsonObject(asyncState).GetObject<ArmDeploymentAsyncResult>();

                    var response = this.Arm.GetDeployment(ResourceGroupName, depInfo.DeploymentName).Result;
                    var opresult = this.GetOpResult(response);

                    // The appended text is empty when no step failed or when the steps could not
                    // be read.
                    var opStatus = GetDeploymentOpsStatus(ResourceGroupName, depInfo.DeploymentName);
                    opresult.ResultMessage = opresult.ResultMessage + Environment.NewLine + opStatus;
                    return opresult;
                }
                catch (Exception ex)
                {

                    return OperationResult.GetRetryableError("Error getting deployment info: " + ex.Message, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds one line per deployment step whose provisioning state is Failed, giving the
        /// target resource, status code and message. The empty catch means a failed lookup never
        /// fails the poll; whatever text was built up to that point is returned.
        /// </summary>
        protected string GetDeploymentOpsStatus(string rgName, string dpName)
        {
            string msg = "";
            try
            {
                var res = this.Arm.GetDeploymentSteps(rgName, dpName).Result;

                // The match ignores case, so "failed" and "FAILED" both count.
                var opSteps = res.Operations.Where(o => o.Properties.ProvisioningState.Equals("Failed", StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var step in opSteps)
                {
                    // A step with no target resource gets an empty resource name instead of
                    // throwing.
                    msg += $"Resource:{ (step.Properties.TargetResource != null ? step.Properties.TargetResource.ResourceName : "")} Status: {step.Properties.StatusCode} Msg: {step.Properties.StatusMessage} { Environment.NewLine}";
                }
            }
            catch { }


            return msg;
        }
    }

    public class DeleteArmVMOp : AbstractAzureOperation
    {
        public override string OpDescription
        {
            get { return "DeleteArmVMOp"; }
        }
        public int VMConfigDataId { get; set; }
        public string ResourceGroupName { get; set; }

        public DeleteArmVMOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {

            using (var context = this.RepositoryFactory.Create())
            {
                // The record's VMName, not an Azure resource id, identifies the VM in every Azure
                // call below.
                IVMConfigData v = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);
                var vhdBlobs = new List<string>();
                var nicRefs = new List<string>();
                Microsoft.Azure.Management.Compute.Models.VirtualMachine vmdetailsFromAzure = null;

                using (var cc = Arm.GetComputeManagementClient().Result)
                {
                    try
                    {
                        // If this throws a not-found error, vmdetailsFromAzure stays null, and
                        // that null is what selects the already-gone path below.
                        vmdetailsFromAzure = cc.VirtualMachines.GetAsync(ResourceGroupName, v.VMName, Microsoft.Azure.Management.Compute.Models.InstanceViewTypes.InstanceView).Result;

                        if (vmdetailsFromAzure.StorageProfile.OsDisk.Vhd != null)
                            vhdBlobs.Add(vmdetailsFromAzure.StorageProfile.OsDisk.Vhd.Uri);
                        vhdBlobs.AddRange(vmdetailsFromAzure.StorageProfile.DataDisks.Where(d => d.Vhd != null).Select(d => d.Vhd.Uri));
                        nicRefs.AddRange(vmdetailsFromAzure.NetworkProfile.NetworkInterfaces.Select(n => n.Id));


                    }
                    catch (Exception ex)
                    {
                        //catch only if not found...
                        if (!IsNotFoundException(ex))
                        {
                            // Any other error leaves Execute uncaught, since Execute has no outer
                            // handler.
                            throw;
                        }
                    }
                }
                if (vmdetailsFromAzure == null)
                {
                    return MarkVmAsDeletedAndCallPostDelete($"{"VM doesnt seem to exist in Azure."} Resource Group:{ResourceGroupName}, VM Name:{v.VMName}", v, context);
                }

                return DeleteAzureVM(v, context, this.Arm, ResourceGroupName);

            }

        }
        /// <summary>
        /// Tests for the case-sensitive substring "not found". For an AggregateException, each
        /// inner exception is checked first. Failing that, only ex.InnerException's message is
        /// checked, or ex's own message when there is no inner exception. Example: an
        /// AggregateException wrapping a CloudException whose message ends in "was not found"
        /// returns true.
        /// </summary>
        private static bool IsNotFoundException(Exception ex)
        {
            bool isNotFound = false;
            if (ex is AggregateException aggEx)
            {
                isNotFound = aggEx.InnerExceptions.Any(e => e.Message.Contains("not found"));
            }
            if (isNotFound)
                return true;
            else
                isNotFound = ex.InnerException != null ? ex.InnerException.Message.Contains("not found") : ex.Message.Contains("not found");

            return isNotFound;

        }

        /// <summary>
        /// Deletes the VM with a fixed API version string. A 404 counts as success, because the VM
        /// is already absent. Any other non-success status marks the record Failed, saves it and
        /// returns a retryable error.
        /// </summary>
        public static OperationResult DeleteAzureVM(IVMConfigData v, IVConnectOpsProviderRepository context, ArmHelper arm, string resourceGroupName)
        {

            var deleteResponse = arm.DeleteVirtualMachine(resourceGroupName, v.VMName, "2015-06-15").Result;

            if ((deleteResponse.Response.IsSuccessStatusCode) || deleteResponse.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return MarkVmAsDeletedAndCallPostDelete($"{"Successfully initiated delete."} Resource Group:{resourceGroupName}, VM Name:{v.VMName}. Request Id:{deleteResponse.RequestId}. Status Code:{deleteResponse.Response.StatusCode}.", v, context);
            }
            else
            {
                string msg = $"{ "Error deleting VM."} Resource Group:{resourceGroupName}, VM Name:{v.VMName} Request Id:{deleteResponse.RequestId}. Status Code:{deleteResponse.Response.StatusCode}. Reason:{deleteResponse.Response.ReasonPhrase}.";
                EventLogLogger.LogWarning(msg);
                v.OperationStatus = ResourceConfigOperationStatus.Failed;
                v.LastOperationMessage = msg;
                v.LastOperationTime = DateTime.UtcNow;
                // UpdateStatus sets OperationStatus again and writes the operation log before the
                // explicit save.
                UpdateStatus(v, context, msg, ResourceConfigOperationStatus.Failed);
                context.SaveChanges();
                return OperationResult.GetRetryableError(msg);
            }


        }

        /// <summary>
        /// Order matters here. The record is set Completed and Deleted and saved first; then a call
        /// log entry is added; and only then are the usage records closed. The context must
        /// actually be a VConnectDataContext, or the cast for the call log repository throws
        /// InvalidCastException.
        /// </summary>
        private static OperationResult MarkVmAsDeletedAndCallPostDelete(string msg, IVMConfigData v, IVConnectOpsProviderRepository context)
        {
            EventLogLogger.LogInfo(msg);

            v.OperationStatus = ResourceConfigOperationStatus.Completed;
            v.LastOperationMessage = msg;
            v.LastOperationTime = DateTime.UtcNow;
            UpdateStatus(v, context, msg, ResourceConfigOperationStatus.Completed, ResourceConfigState.Deleted);
            context.SaveChanges();
            var logRepository = new CallLogsRepository((VConnect.Api.DataContext.VConnectDataContext)context);
            var callLogData = new CallLogIn
            {
                TrackingId = Guid.NewGuid().ToString(),
                SubscriptionId = v.SubscriptionId,
                CallingUserId = v.UpdatedByUser,
                CallingMethodName = $"{v.VMName}-VMDeletion",
                TargetResourceName = v.VMName,
                IsError = false,
                Message = "Operation completed successfully",
                Timestamp = DateTime.Now
            };
            logRepository.AddCallLogData(callLogData);

            // An empty string, not null, is passed, so the default message in PostAzureVmDelete is
            // not used.
            PostAzureVmDelete(v, "", context);

            return OperationResult.GetSuccess(msg);
        }

        /// <summary>
        /// Stamps the current UTC time as the end of every usage record for this VM that has no end
        /// time, then saves. Zero records or more than one are only logged as warnings; all open
        /// records are still closed.
        /// </summary>
        private static string PostAzureVmDelete(IVMConfigData vm, string deleteVmMessage, IVConnectOpsProviderRepository context)
        {
            var msg = deleteVmMessage ?? "Successfully deleted Azure VM";

            vm.CurrentState = ResourceConfigState.Deleted;
            List<IRawUsageData> lastRawUsageList = context.GetRawUsages().Where(ru => ru.VMConfigId == vm.Id && !ru.UsageEndTime.HasValue).ToList();
            if (lastRawUsageList.Count == 0)
            {
                EventLogLogger.LogWarning("No last RawUsage record found for VMConfig " + vm.Id.ToString());
            }
            else if (lastRawUsageList.Count > 1)
            {
                EventLogLogger.LogWarning("More than one RawUsage record found with endtime as null, for VMConfig " + vm.Id.ToString());
            }
            foreach (var lastRawUsage in lastRawUsageList)
            {
                lastRawUsage.UsageEndTime = DateTime.UtcNow;
            }

            context.SaveChanges();
            return msg;

        }

        /// <summary>
        /// Builds a log line from the message, the new operation status and the state. The state is
        /// changed only when one is given and it differs from the current state. Example: Completed
        /// with Deleted on a Running VM logs "msg. Moving to opState: Completed. In State: Running.
        /// Moving to State: Deleted".
        /// </summary>
        public static void UpdateStatus(IVMConfigData v, IVConnectOpsProviderRepository context, string opMessage, ResourceConfigOperationStatus currentStatus, ResourceConfigState? currentState = null, bool isError = false, string stackTrace = null)
        {
            string opMsg = "Moving to opState: " + currentStatus.ToString();
            string prevState = "In State: " + v.CurrentState.ToString();
            v.OperationStatus = currentStatus;
            if (currentState != null && v.CurrentState != currentState.Value)
            {
                v.CurrentState = currentState.Value;
                prevState += ". Moving to State: " + currentState.Value.ToString();
            }
            var logMsg = $"{opMessage}. {opMsg}. {prevState}";


            context.UpdateVMConfigLastOperation(v, logMsg, stackTrace, null, "INFO"); //saves changes internally
        }
    }

}
