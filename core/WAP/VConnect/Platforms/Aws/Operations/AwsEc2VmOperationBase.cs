/*
 * Base class for EC2 VM operations that reads a VM's stored configuration, fills the operation's
 * properties from its parameter values, polls the EC2 instance state for asynchronous progress and
 * writes outcomes back to the VM config record. Each config or template lookup opens its own
 * repository context from RepositoryFactory. GetAsyncResult deserializes the async state, and
 * GetOpResult maps the instance state to a wait, error or success result; any exception on that
 * path goes through UpdateVmConfigAndGetErrorResult. UpdateVMConfigStatus lets derived operations
 * record a result against the same config row, found by SubscriptionId and VMConfigDataId.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.Operations
{
    /// <summary>
    /// AWS specific Virtual Machine Operation base class.
    /// </summary>
    public abstract class AwsEc2VmOperationBase : AbstractAwsEc2VmOperation
    {
        /// <summary>
        /// Together with SubscriptionId, this identifies the config row read by VmConfig and
        /// written by both update methods.
        /// </summary>
        public int VMConfigDataId { get; set; }

        /// <summary>
        /// Gets VmConfig. Used to call repository methods
        /// </summary>
        protected internal IVMConfigData VmConfig
        {
            get
            {
                // Every read opens and disposes a fresh repository context and queries again, so
                // each access costs a query; with no factory the result is null.
                IVMConfigData vmConfig = null;
                if (RepositoryFactory != null)
                {
                    using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
                    {
                        vmConfig = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);
                    }
                }
                else
                {
                    return null;
                }

                return vmConfig;
            }
        }

        /// <summary>
        /// Gets VmTemplateDef. Used to call repository methods
        /// </summary>
        protected internal IVMTemplateDefData VmTemplateDef
        {
            get
            {
                IVMTemplateDefData vmtemplateDef = null;
                if (RepositoryFactory != null)
                {
                    using (IVConnectOpsProviderRepository context = RepositoryFactory.Create())
                    {
                        // A config with no template id falls back to 0 through default(int), and
                        // template definition 0 is then looked up.
                        int? tId = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId).VMTemplateId;
                        vmtemplateDef = context.GetVMTemplateDef(tId ?? default(int));
                    }
                }
                else
                {
                    return null;
                }

                return vmtemplateDef;
            }
        }

        /// <summary>
        /// AwsEc2VmOperationBase constructor
        /// </summary>
        /// <param name="repository">Repository factory</param>
        /// <param name="inputParameters">JSON with input parameters</param>
        protected AwsEc2VmOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            // Runs in the base constructor, so a derived override of GetParamValues is called
            // before the derived constructor body has run and must not depend on fields that body
            // sets.
            DataMapper.FillProperties(this, this.GetParamValuesWithTemplateParams());
        }

        /// <summary>
        /// Gets the input params for the operation from the VM config
        /// specific param values.
        /// </summary>
        /// <returns>JsonParameters instance</returns>
        protected JsonParameters GetParamValuesWithTemplateParams()
        {
            JsonParameters retParams = new JsonParameters();

            // Flattens the ParamVal entries into name/value pairs; the dictionary keys are ignored
            // and each entry's own Name is used.
            foreach (SelbeLix.WAP.Common.ParamVal paramVal
                in GetParamValues().Values)
            {
                // Adding the fetched param values to JsonParameters
                retParams.Add(paramVal.Name, paramVal.Value);
            }

            return retParams;
        }

        /// <summary>
        /// Gets VM config specific params.
        /// </summary>
        /// <returns>ParamterValues</returns>
        protected virtual ParameterValues GetParamValues()
        {
            // Hands the freshly read config, which is null when RepositoryFactory is null, to the
            // inherited GetParamValues overload.
            ParameterValues paramVals = GetParamValues(VmConfig);
            return paramVals;
        }

        /// <summary>
        /// Queries the results periodically. 
        /// </summary>
        /// <param name="asyncState">JSON output returned from the Execute() to keep track of operation</param>
        /// <returns>Returns the operation continuation result</returns>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            // The context is opened outside the try so the catch can use it to record the error; a
            // failure in Create itself is not caught here.
            using (IVConnectOpsProviderRepository context = this.RepositoryFactory.Create())
            {
                try
                {
                    // asyncState is the JSON produced earlier for this operation; any exception
                    // while parsing it or querying AWS lands in the catch below.
                    AwsEc2VmOperationAsyncResult awsAsyncResutl = new JsonObject(asyncState).GetObject<AwsEc2VmOperationAsyncResult>();
                    return this.GetOpResult(awsAsyncResutl, context);
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                    string details = ex.ToString();
                    // Turns the exception into a completed-with-error result after marking the VM
                    // config as Error.
                    return UpdateVmConfigAndGetErrorResult(context, msg, details);
                }
            }
        }


        /// <summary>
        /// Maps the instance's current EC2 state to an operation result without touching the VM
        /// config record.
        /// </summary>
        protected OperationResult GetOpResult(AwsEc2VmOperationAsyncResult awsAsyncResult, IVConnectOpsProviderRepository context)
        {
            // Get status of the instance
            AwsClient.SetCreds(this.Connection.AwsAccessKeyId, this.Connection.AwsSecretAccessKey, this.Connection.RegionName);
            // Credentials and region are set from the connection on every poll, before the
            // instance is looked up by the ResourceId saved in the async state.
            var ec2Instance = AwsClient.GetVirtualMachineById(awsAsyncResult.ResourceId);

            var state = ec2Instance.State.Name;

            if (state == Amazon.EC2.InstanceStateName.Pending)
            {
                // A pending instance keeps the operation waiting and passes the same async state
                // back, so the next poll repeats this lookup.
                return OperationResult.GetWaitForAsyc("Pending", awsAsyncResult, 1d);
            }
            else if (state == Amazon.EC2.InstanceStateName.Terminated)
            {
                // Instance has moved to Terminated state
                return OperationResult.GetCompletedWithError("Instance has got terminated", null,
                    new JsonObject(awsAsyncResult).ToString());
            }
            else // Running/Stopped
            {
                // Every other state counts as success; for example, a running instance gives
                // "Instance has moved to running state".
                return OperationResult.GetSuccessWithResult(string.Format("Instance has moved to {0} state",
                                state.Value), null);
            }
        }

        /// <summary>
        /// Updates vm config status and gets error result
        /// </summary>
        /// <param name="context">Repository context</param>
        /// <param name="msg">Error message</param>
        /// <param name="details">Error details</param>
        /// <returns>OperationResult with error</returns>
        protected OperationResult UpdateVmConfigAndGetErrorResult(
            IVConnectOpsProviderRepository context,
            string msg,
            string details)
        {
            string errorMsg = "Error getting deployment info: " + msg;
            IVMConfigData vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
            // With no config row, the error is only returned and nothing is persisted.
            if (vmConfig == null)
            {
                return OperationResult.GetCompletedWithError(errorMsg, details);
            }

            vmConfig.CurrentState = ResourceConfigState.Error;
            // For msg "timeout" the stored message reads "Deployment Error. Error getting
            // deployment info: timeout".
            vmConfig.LastOperationMessage = "Deployment Error. " + errorMsg;
            vmConfig.OperationStatus = ResourceConfigOperationStatus.Error;
            vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
            vmConfig.LastOperationTime = DateTime.UtcNow;

            context.SaveChanges();

            return OperationResult.GetCompletedWithError(errorMsg, details);
        }

        protected void UpdateVMConfigStatus(IVConnectOpsProviderRepository context,
                                            OperationResult result,
                                            string vmUniqueId = null)
        {
            IVMConfigData vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);

            // A null or blank id leaves the stored UniqueId unchanged.
            if (!string.IsNullOrWhiteSpace(vmUniqueId))
            {
                vmConfig.UniqueId = vmUniqueId;
            }

            // Only Success and FailureNonRetryable change CurrentState; WaitForAsync sets
            // OperationStatus to InProgress, while retryable and unrecognised results update just
            // the message and timestamps.
            if (result.ResultStatus
                == OperationResultStatus.Success)
            {
                vmConfig.CurrentState = ResourceConfigState.Created;
                vmConfig.LastOperationMessage = "Success. " + result.ResultMessage;
                vmConfig.OperationStatus = ResourceConfigOperationStatus.Success;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus ==
                        OperationResultStatus.FailureNonRetryable)
            {
                vmConfig.CurrentState = ResourceConfigState.Error;
                vmConfig.LastOperationMessage = "Deployment Error. " + result.ResultMessage;
                vmConfig.OperationStatus = ResourceConfigOperationStatus.Error;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
                vmConfig.CurrentState = ResourceConfigState.Error;
            }
            else if (result.ResultStatus ==
                        OperationResultStatus.FailureRetryable)
            {
                vmConfig.LastOperationMessage = "Deployment Retryable Error. " + result.ResultMessage;
                vmConfig.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfig.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus ==
                        OperationResultStatus.WaitForAsync)
            {
                vmConfig.OperationStatus = ResourceConfigOperationStatus.InProgress;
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
            // A single SaveChanges persists whichever branch's changes were made to the config
            // fetched from this context.
            context.SaveChanges();
        }

    }
}
