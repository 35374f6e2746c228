/*
 * Serves as the base for operations on one stored VM configuration record, found by SubscriptionId
 * and VMConfigDataId, whose work runs as asynchronous SPF jobs. The constructor fills the
 * operation's own properties from parameter values resolved through that record. GetAsyncResult
 * decodes the saved async state, waits on the job through SpfClient, and maps the job status to an
 * OperationResult. Failures to decode or poll are written back to the record as an error.
 * UpdateVMConfigStatus lets subclasses copy any result into the record, and every repository
 * access opens and disposes its own context.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    public abstract class SpfVmCloudVmOperationBase : AbstractSpfVmCloudOperation
    {
        /// <summary>
        /// Together with SubscriptionId this keys every VM configuration lookup in this class.
        /// </summary>
        public int VMConfigDataId { get; set; }

        /// <summary>
        /// Each read opens a fresh repository context and returns the record fetched through it, or
        /// null when no factory is set.
        /// </summary>
        protected internal IVMConfigData VmConfig
        {
            get
            {
                if (RepositoryFactory == null) return null;
                using (var context = RepositoryFactory.Create())
                {
                    return context.GetVMConfig(SubscriptionId, VMConfigDataId); // cannot be extension method, unit tests with fakes fail
                }
            }
        }

        protected internal IVMTemplateDefData VmTemplateDef
        {
            get
            {
                if (RepositoryFactory == null) return null;
                using (var context = RepositoryFactory.Create())
                {
                    // A null VMTemplateId becomes 0 through default(int) before the template
                    // lookup, so a config without a template asks for template id 0.
                    var tempDefId = context.GetVMConfig(SubscriptionId, VMConfigDataId).VMTemplateId;
                    var tempDef = context.GetVMTemplateDef(tempDefId ?? default(int));           // cannot be extension method, unit tests with fakes fail
                    return tempDef;
                }
            }
        }

        protected SpfVmCloudVmOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            // Properties are set from values resolved through VmConfig, so the repository is
            // queried while the object is still being constructed, using whatever SubscriptionId
            // and VMConfigDataId hold at that moment.
            DataMapper.FillProperties(this, GetParamValuesWithTemplateParams());
        }

        /// <summary>
        /// Flattens the resolved parameter values into name/value pairs, one entry per value, in
        /// the order GetParamValues yields them.
        /// </summary>
        protected override JsonParameters GetParamValuesWithTemplateParams()
        {
            var result = new JsonParameters();
            foreach (var paramVal in GetParamValues().Values)
            {
                result.Add(paramVal.Name, paramVal.Value);
            }
            return result;
        }

        protected override ParameterValues GetParamValues()
        {
            return GetParamValues(VmConfig); // cannot be extension method, unit tests with fakes fail
        }

        /// <summary>
        /// asyncState is the JSON form of SpfVmCloudOperationAsyncResult; any exception from
        /// parsing it or from polling the job ends as a completed-with-error result and marks the
        /// record as errored.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            using (var context = RepositoryFactory.Create())
            {
                SpfVmCloudOperationAsyncResult spfAsyncResult;
                try
                {
                    spfAsyncResult = new JsonObject(asyncState).GetObject<SpfVmCloudOperationAsyncResult>();
                    return GetOpResult(spfAsyncResult, context);
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                    string details = ex.ToString();
                    return UpdateVmConfigAndGetErrorResult(context, msg, details);
                }
            }
        }

        protected OperationResult GetOpResult(SpfVmCloudOperationAsyncResult spfAsyncResult, IVConnectOpsProviderRepository context)
        {
            // Blocks the calling thread on the task's Result, with a 30 second wait passed to the
            // client; a faulted task throws here and is caught by GetAsyncResult when called from
            // there.
            var asyncojobTask = SpfClient.GetJobWithWaitToComplete(spfAsyncResult.StampId, spfAsyncResult.SubscriptionId, spfAsyncResult.JobId, TimeSpan.FromSeconds(30));
            var job = asyncojobTask.Result;
            if (job == null)
            {

                string txt_err = string.Format("Job Id: '{0}' Not Found", spfAsyncResult.JobId);
                return UpdateVmConfigAndGetErrorResult(context, txt_err, null);
            }
            // Produces text such as "Job 'X' Status: Running. Is Completed: False. Progress: ..."
            // and appends the problem and recommended action when ErrorInfo is present.
            string txt = string.Format("Job '{0}' Status: {1}. Is Completed: {2}. Progress: {3} ({4}). Start: {5}. End: {6}.",
                                       job.Name, job.Status, job.IsCompleted, job.Progress, job.ProgressValue, job.StartTime, job.EndTime);
            if (job.ErrorInfo != null)
            {
                txt += string.Format(" Problem: {0}. Recommended Action: {1}.",
                                     job.ErrorInfo != null ? job.ErrorInfo.Problem : "", job.ErrorInfo != null ? job.ErrorInfo.RecommendedAction : "");
            }

            // Refreshes the async state from the job, so a running result carries current data
            // into the next poll and an error result serializes it into errorDetails.
            spfAsyncResult.Update(job, Guid.Parse(SubscriptionId));

            // Status is compared case-insensitively: "Running" keeps waiting with ProgressValue,
            // "Completed" succeeds, and any other status, for example "Failed", completes with
            // error.
            switch (job.Status.ToLowerInvariant())
            {
                case "running":
                    var progress = job.ProgressValue;
                    return OperationResult.GetWaitForAsyc(txt, spfAsyncResult, progress);
                case "completed":
                    return OperationResult.GetSuccessWithResult(txt);
                default:
                    return OperationResult.GetCompletedWithError(txt, errorDetails: new JsonObject(spfAsyncResult).ToString());
            }
        }

        /// <summary>
        /// Prefixes the message with "Error getting deployment info: "; when no record exists the
        /// error result is returned without touching the repository.
        /// </summary>
        private OperationResult UpdateVmConfigAndGetErrorResult(IVConnectOpsProviderRepository context, string msg, string details)
        {
            string text = "Error getting deployment info: " + msg;
            var vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
            if (vmConfig == null)
            {
                return OperationResult.GetCompletedWithError(text, details);
            }
            else
            {
                vmConfig.CurrentState = ResourceConfigState.Error;
                vmConfig.LastOperationMessage = "Deployment Error. " + text;
                vmConfig.OperationStatus = ResourceConfigOperationStatus.Error;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
                context.SaveChanges(); // cannot be extension method, unit tests with fakes fail
                return OperationResult.GetCompletedWithError(text, details);
            }
        }


        /// <summary>
        /// Expects the record to exist; vmId replaces UniqueId only when it has a value other than
        /// Guid.Empty.
        /// </summary>
        protected void UpdateVMConfigStatus(IVConnectOpsProviderRepository context, OperationResult result, Guid? vmId)
        {
            var vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
            if (vmId.HasValue)
            {
                if (vmId != Guid.Empty)
                    vmConfig.UniqueId = vmId.ToString();
            }
            // Success, error, RetryableError and waiting are handled in that order; any other
            // status only records its message.
            if (result.ResultStatus == OperationResultStatus.CompletedWithSuccess)
            {
                vmConfig.CurrentState = ResourceConfigState.Created;
                vmConfig.LastOperationMessage = "Success. " + result.ResultMessage;
                vmConfig.OperationStatus = ResourceConfigOperationStatus.Completed;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus == OperationResultStatus.CompletedWithError)
            {
                vmConfig.CurrentState = ResourceConfigState.Error;
                vmConfig.LastOperationMessage = "Deployment Error. " + result.ResultMessage;
                vmConfig.OperationStatus = ResourceConfigOperationStatus.Error;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
                vmConfig.CurrentState = ResourceConfigState.Error;
            }
            else if (result.ResultStatus == OperationResultStatus.RetryableError)
            {
                // CurrentState and OperationStatus are left unchanged so the record still reflects
                // its earlier state; only the message and timestamps change.
                vmConfig.LastOperationMessage = "Deployment Retryable Error. " + result.ResultMessage;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus == OperationResultStatus.WaitingForAsyncCompletion)
            {
                // Marks the operation Started but leaves CurrentState as it was until a final
                // result arrives.
                vmConfig.OperationStatus = ResourceConfigOperationStatus.Started;
                vmConfig.LastOperationMessage = "Deployment Waiting. " + result.ResultMessage;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
            }
            else
            {
                vmConfig.LastOperationMessage = "Deployment unknown status. " + result.ResultMessage;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
            }

            // One SaveChanges call persists every field changed above, including UniqueId.
            context.SaveChanges(); // cannot be extension method, unit tests with fakes fail
        }


    }

}
