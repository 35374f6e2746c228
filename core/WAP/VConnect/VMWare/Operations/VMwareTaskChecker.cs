/*
 * Polls vSphere for one task, looked up by its event chain id, and maps the task's state onto an
 * OperationResult. CheckForLatestStatus wraps getOperationResult and prefixes the result message
 * with the operation description given to the constructor. Once the task is found, the task
 * details are refreshed from it and serialized, and that JSON is passed along with each
 * state-based result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SimpleClient;


using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SimpleClient.Providers;


namespace SelbeLix.WAP.VConnect.VMWare.Operations
{

    public class VMwareTaskChecker
    {
        private readonly string _opDesc;
        public VMwareTaskChecker(string opDesc)
        {
            _opDesc = opDesc;
        }

        public OperationResult CheckForLatestStatus(VMwareTaskDetails taskDetails, IVSphereConnectionData connection)
        {
            var result = getOperationResult(taskDetails, connection);
            // The prefix opens a bracket that only the error-state message closes.
            result.ResultMessage = _opDesc + " [" + result.ResultMessage;
            return result;
        }
        private OperationResult getOperationResult(VMwareTaskDetails taskDetails, IVSphereConnectionData connection)
        {
            var vclient = new VSphereClient(connection, userName: null, password: null);
            var getTaskResult = vclient.GetTasksByEventChainId(new int[] { taskDetails.EventChainId });

            if (!getTaskResult.IsSuccess)
            {
                var message = getTaskResult.Message;
                // Only these two failure texts are treated as transient and retryable; any other
                // lookup failure ends the operation with an error.
                if (message.Contains("Login failed due to a bad username or password") || message.Contains("A General System Error Occurred"))
                {
                    return OperationResult.GetRetryableError(String.Format(message, taskDetails.State, taskDetails.ToString), null);
                }
                else
                {
                    return OperationResult.GetCompletedWithError("Get Task failed:" + message, null);
                }
            }

            //the task list should contain exactly 1 element, otherwise fail the task.
            var tasklist = getTaskResult.GetResult<List<Vim25Api.TaskInfo>>();
            // Zero matches or more than one match both end the operation with an error instead of
            // guessing which task applies.
            if (tasklist.Count != 1)
                return OperationResult.GetCompletedWithError(String.Format("{0}. Got Unexpected Number of tasks {1}", _opDesc, tasklist.Count), null);

            var task = tasklist[0];
            // Updating taskDetails before serializing means customPropValue carries the latest
            // state, error and progress.
            taskDetails.UpdateFrom(task);

            var customPropValue = new SelbeLix.Operations.Common.JsonObject(taskDetails).ToString();
            // State is compared in lower case, so the vSphere casing does not matter.
            switch (taskDetails.State.ToLower())
            {
                case "success":
                    return OperationResult.GetSuccess("Completed Successfully" + taskDetails.ToString, customPropValue);
                case "error":
                    var message = String.Format("{0} {1}]", taskDetails.ErrorMessage, taskDetails.ToString);
                    // A NoDiskSpace fault is treated as retryable; any other fault completes with
                    // an error.
                    if (task.error.fault.GetType() == typeof(Vim25Api.NoDiskSpace))
                        return OperationResult.GetRetryableError(String.Format(message, taskDetails.State, taskDetails.ToString), null, customPropValue);
                    else
                        return OperationResult.GetCompletedWithError(message, null, customPropValue);
                // Running, queued and cancelled tasks are all reported as still in progress, along
                // with PercentComplete.
                case "running":
                case "queued":
                case "cancelled":
                    return OperationResult.GetWaitForAsyc(taskDetails.ToString, customPropValue, taskDetails.PercentComplete);
                // Any state not listed above is treated as retryable rather than final.
                default:
                    message = "Completed With Unknown Result";
                    return OperationResult.GetRetryableError(String.Format(message, taskDetails.State, taskDetails.ToString), null, customPropValue);
            }
        }
    }
}
