/*
 * Shared base for OpenStack VM operations. At construction it fills its own properties from the VM
 * configuration record's parameters. When an asynchronous step is resumed, it polls the OpenStack
 * server status and writes outcomes back onto that record. GetAsyncResult decodes the saved async
 * state, queries the server by resource id and maps its status to success, error or wait. Any
 * exception on that path is recorded as an error on the VM configuration.
 */
using System;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using SelbeLix.WAP.VConnect.DataContracts.OpenStack;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations
{
    public abstract class OpenStackVmOperationBase : AbstractOpenStackVmOperation
    {
        public int VMConfigDataId { get; set; }
        /// <summary>
        /// Each read opens and disposes its own repository context, so repeated reads query again;
        /// without a RepositoryFactory it returns null.
        /// </summary>
        protected internal IVMConfigData VmConfig
        {
            get
            {
                if (RepositoryFactory != null)
                {
                    using (var context = RepositoryFactory.Create())
                    {
                        return (context.GetVMConfig(SubscriptionId, VMConfigDataId));
                    }
                }
                return null;
            }
        }

        protected internal IVMTemplateDefData VmTemplateDef
        {
            get
            {
                if (RepositoryFactory != null)
                {
                    using (var context = RepositoryFactory.Create())
                    {
                        // A null VMTemplateId becomes 0 before the template definition lookup.
                        int? vmTempInfoDefId = context.GetVMConfig(SubscriptionId, VMConfigDataId).VMTemplateId;
                        return context.GetVMTemplateDef(vmTempInfoDefId ?? 0);
                    }
                }
                return null;
            }
        }

        protected OpenStackVmOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            // This runs in the base constructor, so an override of GetParamValues executes before
            // any derived constructor body has run.
            DataMapper.FillProperties(this, GetParamValuesWithTemplateParams());
        }

        protected JsonParameters GetParamValuesWithTemplateParams()
        {
            JsonParameters jsonParameters = new JsonParameters();
            // Each ParamVal is copied by its Name and Value into a new JsonParameters, which the
            // constructor uses to fill this object's properties.
            foreach (ParamVal paramVal in GetParamValues().Values)
            {
                jsonParameters.Add(paramVal.Name, paramVal.Value);
            }
            return jsonParameters;
        }

        protected virtual ParameterValues GetParamValues()
        {
            // Parameters come from the VM configuration record, read through VmConfig and
            // therefore through a new repository context.
            return GetParamValues(VmConfig);
        }


        public override OperationResult GetAsyncResult(string asyncState)
        {
            using (var context = RepositoryFactory.Create())
            {
                try
                {
                    // asyncState is JSON saved from an earlier wait result. Deserializing it and
                    // the status query both sit inside the try, so a malformed state or a failed
                    // call ends in the error path below.
                    var openStackDeploymentasyncResult = new JsonObject(asyncState).GetObject<OpenStackVmOperationasyncResult>();
                    return GetOpResult(openStackDeploymentasyncResult, context);
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                    string detail = ex.ToString();
                    return UpdateVmConfigAndGetErrorResult(context, msg, detail);
                }
            }
        }

        protected OperationResult GetOpResult(OpenStackVmOperationasyncResult openStackAsyncResult, IVConnectOpsProviderRepository context)
        {
            var client = new VConnectOpenStackClient(this.Connection, null);
            // The async client call is run on the thread pool and blocked on with Result, so this
            // method stays synchronous.
            string status = Task.Run(() => client.GetVirtualMachineById(openStackAsyncResult.ResourceId)).Result.ServerDetail.Status;
            if (status == "ACTIVE")
            {
                return OperationResult.GetSuccessWithResult(string.Format("Instance has moved to {0} state", status), null);
            }
            if (status == "ERROR")
            {
                return OperationResult.GetCompletedWithError("Instance has got terminated", null, new JsonObject(openStackAsyncResult).ToString());
            }
            // Any other status, for example BUILD, returns a wait result carrying the same async
            // state, so a later call can decode the same resource id.
            return OperationResult.GetWaitForAsyc("Pending", openStackAsyncResult, 1);
        }

        protected OperationResult UpdateVmConfigAndGetErrorResult(IVConnectOpsProviderRepository context, string msg, string details)
        {
            // For msg "timeout", the stored message becomes "Deployment Error. Error getting
            // deployment info: timeout".
            string resultMsg = "Error getting deployment info: " + msg;

            IVMConfigData vmConfigData = context.GetVMConfig(SubscriptionId, VMConfigDataId);

            // Without a config record nothing is persisted; the error result is returned alone.
            if (vmConfigData == null)
            {
                return OperationResult.GetCompletedWithError(resultMsg, details);
            }

            vmConfigData.CurrentState = ResourceConfigState.Error;
            vmConfigData.LastOperationMessage = "Deployment Error. " + resultMsg;
            vmConfigData.OperationStatus = ResourceConfigOperationStatus.Failed;
            vmConfigData.LastConfigUpdatedTime = DateTime.UtcNow;
            vmConfigData.LastOperationTime = DateTime.UtcNow;
            context.SaveChanges();
            return OperationResult.GetCompletedWithError(resultMsg, details);
        }



        protected void UpdateVMConfigStatus(IVConnectOpsProviderRepository context, OperationResult result, string vmUniqueId)
        {
            IVMConfigData vmConfigData = context.GetVMConfig(SubscriptionId, VMConfigDataId);
            // A blank vmUniqueId leaves the stored UniqueId untouched.
            if (!string.IsNullOrWhiteSpace(vmUniqueId))
            {
                vmConfigData.UniqueId = vmUniqueId;
            }

            // Only Success and Failed change CurrentState. Waiting sets OperationStatus to
            // InProgress, while Retryable and other statuses update only the message and
            // timestamps.
            if (result.ResultStatus == OperationResultStatus.Success)
            {
                vmConfigData.CurrentState = ResourceConfigState.Created;
                vmConfigData.LastOperationMessage = "Success. " + result.ResultMessage;
                vmConfigData.OperationStatus = ResourceConfigOperationStatus.Successful;
                vmConfigData.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfigData.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus == OperationResultStatus.Failed)
            {
                vmConfigData.CurrentState = ResourceConfigState.Error;
                vmConfigData.LastOperationMessage = "Deployment Error. " + result.ResultMessage;
                vmConfigData.OperationStatus = ResourceConfigOperationStatus.Failed;
                vmConfigData.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfigData.LastOperationTime = DateTime.UtcNow;
                vmConfigData.CurrentState = ResourceConfigState.Error;
            }
            else if (result.ResultStatus == OperationResultStatus.Retryable)
            {
                vmConfigData.LastOperationMessage = "Deployment Retryable Error. " + result.ResultMessage;
                vmConfigData.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfigData.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus == OperationResultStatus.Waiting)
            {
                vmConfigData.OperationStatus = ResourceConfigOperationStatus.InProgress;
                vmConfigData.LastOperationMessage = "Deployment Waiting. " + result.ResultMessage;
                vmConfigData.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfigData.LastOperationTime = DateTime.UtcNow;
            }
            else
            {
                vmConfigData.LastOperationMessage = "Deployment unknown status. " + result.ResultMessage;
                vmConfigData.LastConfigUpdatedTime = DateTime.UtcNow;
                vmConfigData.LastOperationTime = DateTime.UtcNow;
            }
            // All changes from whichever branch ran are saved in one call at the end.
            context.SaveChanges();
        }
    }
}
