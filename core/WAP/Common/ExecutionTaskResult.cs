using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common.PowerShell.PsHost;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Represents the result from executing an operation in the operation queue.
    /// </summary>
    public class ExecutionTaskResult
    {
        #region Properties/Fields

        /// <summary>
        /// Gets or sets a value indicating whether this instance is success.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is success; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public string Exception { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public object Result { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is retryable.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is retryable; otherwise, <c>false</c>.
        /// </value>
        public bool IsRetryable { get; set; }

        /// <summary>
        /// Gets or sets the host output.
        /// </summary>
        /// <value>The host output.</value>
        public string HostOutput { get; set; }

        public List<PsHostOutputRecord> HostOutputRecords { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// prevResult is kept in Result, which holds any object; the factory taking resultObj
        /// replaces it.
        /// </summary>
        public ExecutionTaskResult(bool isSuccess, string message = null, ExecutionTaskResult prevResult = null, bool isRetryable = false, string excception = null)
        {
            this.IsSuccess = isSuccess;
            this.Message = message;
            this.Result = prevResult;
            this.IsRetryable = isRetryable;
            this.Exception = excception;
        }

        #endregion Constructor

        public static ExecutionTaskResult GetSuccess(string message = null, object resultObj = null, ExecutionTaskResult prevResult = null)
        {
            // Success result with resultObj in Result, which replaces prevResult.
            return ExecutionTaskResult.Get(resultObj, true, message, prevResult);
        }

        public static ExecutionTaskResult GetError(string message = null, ExecutionTaskResult prevResult = null, bool isRetryable=false, string exception =null)
        {
            // Error result, with prevResult kept in Result.
            return new ExecutionTaskResult(false, message, prevResult, isRetryable, exception);
        }

        public static ExecutionTaskResult Get(bool isSuccess, string message = null, ExecutionTaskResult prevResult = null)
        {
            return new ExecutionTaskResult(isSuccess: isSuccess, message: message, prevResult: prevResult, isRetryable: false, excception: null);
        }

        public static ExecutionTaskResult Get(object resultObj, bool isSuccess = true, string message = null, ExecutionTaskResult prevResult = null)
        {
            // The initializer runs after the constructor, so Result ends up as resultObj and
            // prevResult is dropped.
            return new ExecutionTaskResult(isSuccess, message, prevResult, false, null) { Result = resultObj };
        }

        /// <summary>
        /// Returns null when Result is empty or is not a T.
        /// </summary>
        public T GetResult<T>() where T : class
        {
            if (this.Result != null)
            {
                return this.Result as T;
            }
            return null;
        }
    }
}
