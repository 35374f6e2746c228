/*
 * Provides the shared steps of VM provisioning: recording a config's operation status, recording
 * errors, and running file-based PowerCLI scripts on the vSphere script server. UpdateStatus
 * writes the status through the repository, then refreshes the same config in
 * SubscriptionConfigUpdater's cache. HandleProvisioningException logs an exception and finishes in
 * UpdateStatus. Execute checks a flag, read once from app settings in the static constructor, that
 * can turn failed script results into successes.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Engine.Queues;
using SelbeLix.WAP.VConnect.Api.Engine.Queues.VMProvision;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SimpleClient.Providers;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Service.Email;

namespace SelbeLix.WAP.VConnect.Api.Engine.VMProvision
{
    using Constants = SelbeLix.WAP.Common.Constants;

    public static class VMProvisionExtensions
    {
        // VM config custom properties of the vCenter location (the keys VMwareVMLocation reads).
        public const string CUSTOM_PROP_VMPATH = VConnectConstants.VMPropertyVMPathName;
        public const string CUSTOM_PROP_FOLDERNAME = VConnectConstants.VMPropertyParentFolder;
        public const string CUSTOM_PROP_ROOT_FOLDERPATHFORVMFOLDERS = VConnectConstants.VMPropertyRootFolderPath;

        /// <summary>
        /// False unless the SuppressRestAPIError app setting parses as true; a missing or
        /// unparsable value leaves it false, because TryParse writes false on failure.
        /// </summary>
        private static readonly bool s_suppressRestAPIError;

        static VMProvisionExtensions()
        {
            try
            {
                bool.TryParse(ConfigurationManager.AppSettings["SuppressRestAPIError"], out s_suppressRestAPIError);
            }
            catch
            {
                // Suppress any exceptions while reading the configuration.
            }
        }

        public static void UpdateStatus(this IVMConfigData v, IVConnectOpsProviderRepository context, string opMessage, ResourceConfigOperationStatus currentStatus, ResourceConfigState? currentState = null, bool isError = false, string stackTrace = null, bool emailOps = false)
        {
            string opStatus = "OperationStatus: " + currentStatus.ToString();
            // The state is captured before any change, so the message carries both values:
            // "Starting" with status Failed and new state Removed on a Created config gives
            // "Starting[OperationStatus: Failed][State: Created, NewState: Removed]."
            string state = "State: " + v.CurrentState.ToString();

            v.OperationStatus = currentStatus;
            if (currentState.HasValue)
            {
                // A null currentState, or one equal to the current value, leaves both the state
                // and the message part unchanged.
                if (v.CurrentState != currentState.Value)
                {
                    v.CurrentState = currentState.Value;
                    state += ", NewState: " + currentState.Value.ToString();
                }
            }

            string updatedMessage = string.Format("{0}[{1}][{2}].", opMessage, opStatus, state);
            string opstep = isError ? Constants.OperationStepErrored : Constants.OperationStepInprogress;

            // Fields are set on the object first, so the persisted row and the cache update below
            // see the same values; the cache only changes if this subscription is already cached.
            context.UpdateVMConfigLastOperation(v, updatedMessage, stackTrace, null, opstep);
            SubscriptionConfigUpdater.UpdateVMConfigCache(v);      
            // emailOps also mails the status line to the operators' mailbox (the SMTP account).
            if (emailOps && context is IVConnectRepository repository)
                EmailHelper.SendEmail(repository, repository.GetSmtpAppSettings("MailNotificationSettingsGroup").SMTPUserId, $"VM {v.VMName}: {currentStatus}", updatedMessage);
        }

        /// <summary>
        /// Marks the config Failed and stores the message, but leaves CurrentState and the
        /// subscription cache alone. errorMessage is used as a format string with ConnectionId as
        /// {0}, so stray braces in it make string.Format throw.
        /// </summary>
        public static void SetErrorStatus(IVConnectRepository context, IVMConfigData v, string errorMessage, string whileDoingWhat)
        {
            StackTrace stackTrace = new StackTrace();
            string wfId = string.Format("[VMConfig: {0}][VMName: {1}][Platform: {2}]", v.Id, v.VMName, v.SubscriptionId);

            EventLogLogger.LogError("Exception {0} for provisioning : {1}. [Error: {2}][StackTrace: {3}]", whileDoingWhat, wfId, errorMessage, stackTrace);
            v.OperationStatus = ResourceConfigOperationStatus.Failed;

            string errMsg = string.Format(errorMessage, v.ConnectionId);
            context.UpdateVMConfigLastOperation(v, errMsg, null, null, Constants.OperationStepErrored);
        }

        public static VSphereClientResult ExecuteScriptOperation(IVConnectRepositoryFactory repositoryFactory, FileBasedScript scriptCommand, AdditionalConfigSettings additionalSettings = null, TimeSpan? timeout = null)
        {
            ScriptServerInfo serviceHost = ServerInfoFactory.GetInstance(repositoryFactory).GetVSpherePowerCLIServerInfo(additionalSettings, true);
            ScriptExecutionTask<ScriptResult> scriptExecutionTask = new ScriptExecutionTask<ScriptResult>(scriptCommand, serviceHost, null);
            // Without a timeout the task keeps its own default OperationTimeout.
            if (timeout != null)
            {
                scriptExecutionTask.OperationTimeout = timeout.Value;
            }

            // Blocks until the queued script finishes, then repackages success, message, raw
            // result and the script's DetailsJson into a VSphereClientResult.
            ExecutionTaskResult engineResult = scriptExecutionTask.QueueAndWaitForCompletion();

            var scriptResult = engineResult.GetResult<ScriptResult>();

            return new VSphereClientResult(engineResult.IsSuccess, engineResult.Message)
            {
                Result = engineResult.Result,
                ResultJson = scriptResult.DetailsJson
            };
        }

        public static ScriptResult Execute(IVConnectRepository context, FileBasedScript command, AdditionalConfigSettings additionalSettings = null)
        {
            ScriptServerInfo serviceHost = ServerInfoFactory.GetInstance(context).GetVSpherePowerCLIServerInfo(additionalSettings, true);
            
            ScriptExecutionTask<ScriptResult> scriptExecutionTask = new ScriptExecutionTask<ScriptResult>(command, serviceHost, null);
            ExecutionTaskResult engineResult = scriptExecutionTask.QueueAndWaitForCompletion();
            ScriptResult result = null;

            // A null engine result becomes a failed ScriptResult naming the command's type, so
            // this path still returns a result object.
            if (engineResult == null)
            {
                result = new ScriptResult()
                {
                    IsSuccess = false,
                    Message = "failed to execute script command, " + command.GetType().Name + " can not be null"
                };

                return result;
            }
            else
            {
                result = engineResult.GetResult<ScriptResult>();
            }

            // With the setting on, any failure is logged and then reported as success, so callers
            // cannot tell a failed script from a working one.
            if (s_suppressRestAPIError)
            {
                EventLogLogger.LogError("Suppressing REST API Error for vConnect sake. Error messge from API: {0}", result.Message);
                result.IsSuccess = true; // To make vConnect success.
            }

            return result;
        }

        public static void HandleProvisioningException(Exception ex, IVMConfigData v, IVConnectRepository context, ResourceConfigOperationStatus newStatus, string message)
        {
            string exceptionMessage = "Exception while {0}. {1}";
            string stackTraceStr = ex.ToString();

            // For SelbeLixOpError, the script's LogMessage is appended to the details that are
            // logged and stored as the stack trace.
            if (typeof(SelbeLixOpError).IsInstanceOfType(ex))
            {
                SelbeLixOpError cex = (SelbeLixOpError)ex;
                stackTraceStr = stackTraceStr + ", ScriptError: " + cex.LogMessage;
            }

            Trace.TraceError(exceptionMessage, message, stackTraceStr);
            EventLogLogger.LogError(exceptionMessage, message, stackTraceStr);

            // The message "cloning VM" with ex.Message "Timeout" is stored as "cloning VM.
            // Timeout"; since no currentState is passed, the state is kept, and isError marks the
            // step as errored.
            string errorMessage = string.Format("{0}. {1}", message, ex.Message);
            v.UpdateStatus(context, errorMessage, newStatus, isError: true, stackTrace: stackTraceStr);
        }
    }
}
