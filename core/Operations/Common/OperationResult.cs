/*
 * Describes the outcome of one run of an operation and offers factory methods for each outcome.
 * Every factory goes through Get, which stamps the time and stores the async state as text.
 * Success factories report 100 percent. Error and waiting factories keep -1 unless the caller
 * gives a percentage.
 */
using System;

namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// What one run of an operation returned. An async state given as an object is kept as its JSON
    /// text, which the operation reads back with JsonObject when it is polled.
    /// </summary>
    public class OperationResult : IOperationResult
    {
        public OperationResult()
        {
            // Both the timestamp and the percentage are set here, so even a result built with an
            // object initializer has them.
            ResultTimestamp = DateTime.UtcNow;
            // -1 is the value used when no percentage is given.
            PercentComplete = -1;
        }

        public string AsyncState { get; set; }
        public string ResultException { get; set; }
        public string ResultMessage { get; set; }
        public JsonParameters ResultData { get; set; }
        public double PercentComplete { get; set; }
        public OperationResultStatus ResultStatus { get; set; }
        public DateTime ResultTimestamp { get; set; }
        public string HostOutput { get; set; }
        public string ResultDisplayMessage { get; set; }

        /// <summary>True when the operation completed with success.</summary>
        public bool IsCompletedSuccessfully => ResultStatus == OperationResultStatus.CompletedWithSuccess;

        public static OperationResult Get(OperationResultStatus status, string message, string exception, JsonParameters result = null, object asyncState = null, double percentComplete = -1)
        {
            return new OperationResult
            {
                ResultStatus = status,
                ResultMessage = message,
                ResultException = exception,
                ResultData = result,
                AsyncState = asyncState == null ? null : asyncState as string ?? new JsonObject(asyncState).ToString(),
                PercentComplete = percentComplete
            };
        }

        public static OperationResult GetSuccess(string message, string hostOutput = null)
        {
            // Success always reports 100 percent complete.
            var result = Get(OperationResultStatus.CompletedWithSuccess, message, null, null, null, 100);
            result.HostOutput = hostOutput;
            return result;
        }

        public static OperationResult GetSuccessWithResult(string message, JsonParameters result = null)
        {
            return Get(OperationResultStatus.CompletedWithSuccess, message, null, result, null, 100);
        }

        public static OperationResult GetCompletedWithError(string message, string errorDetails = null, string hostOutput = null)
        {
            // The percentage stays at -1, since Get's default is used.
            var result = Get(OperationResultStatus.CompletedWithError, message, errorDetails);
            result.HostOutput = hostOutput;
            return result;
        }

        public static OperationResult GetCompletedWithErrorAndResult(string message, string errorDetails = null, JsonParameters result = null)
        {
            return Get(OperationResultStatus.CompletedWithError, message, errorDetails, result);
        }

        public static OperationResult GetRetryableError(string message, string exception = null, string hostOutput = null)
        {
            // Gives the RetryableError status; what counts as a retry is left to the code that
            // reads the status.
            var result = Get(OperationResultStatus.RetryableError, message, exception);
            result.HostOutput = hostOutput;
            return result;
        }

        public static OperationResult GetWaitForAsyc(string message, object asyncState, double percentComplete = -1, JsonParameters result = null)
        {
            // Like GetWaitingExecutionStatus, but the async state is required and result data can
            // go with it.
            return Get(OperationResultStatus.WaitingForAsyncCompletion, message, null, result, asyncState, percentComplete);
        }

        public static OperationResult GetWaitingExecutionStatus(string message, object asyncState = null, double percentComplete = -1)
        {
            return Get(OperationResultStatus.WaitingForAsyncCompletion, message, null, null, asyncState, percentComplete);
        }
    }
}
