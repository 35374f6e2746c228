using System;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Outcome of an operation; Result either carries a returned object or chains to a previous
    /// result.
    /// </summary>
    public class ExecutionTaskResult
    {
        /// <summary>
        /// Indicates whether the operation was successful or failed. 
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Holds any message for this task.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Holds any exception for this task.
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// Holds any result object for this task.
        /// </summary>
        public object Result { get; set; }

        public ExecutionTaskResult(bool isSuccess, string message = null, ExecutionTaskResult prevResult = null)
        {
            IsSuccess = isSuccess;
            Message = message;

            // A previous result is kept in Result, so results chain backwards.
            Result = prevResult;
        }

        /// <summary>
        /// Generate a ExecutionTaskResult indicating success, and with a message and/or result object
        /// </summary>
        public static ExecutionTaskResult GetSuccess(string message = null, object resultObj = null, ExecutionTaskResult prevResult = null)
        {
            // Routed through Get(object, ...), so resultObj replaces any prevResult in Result,
            // even when resultObj is null.
            return ExecutionTaskResult.Get(resultObj, true, message, prevResult);
        }

        /// <summary>
        /// Generate a ExecutionTaskResult indicating failure, and with a message
        /// </summary>
        public static ExecutionTaskResult GetError(string message = null, ExecutionTaskResult prevResult = null)
        {
            return new ExecutionTaskResult(false, message, prevResult);
        }

        /// <summary>
        /// Generate a ExecutionTaskResult indicating true or false and with a message
        /// </summary>
        public static ExecutionTaskResult Get(bool isSuccess, string message = null, ExecutionTaskResult prevResult = null)
        {
            return new ExecutionTaskResult(isSuccess, message, prevResult);
        }

        public static ExecutionTaskResult Get(object resultObj, bool isSuccess = true, string message = null, ExecutionTaskResult prevResult = null)
        {
            return new ExecutionTaskResult(isSuccess, message, prevResult)
            {
                Result = resultObj
            };
        }

        /// <summary>
        /// Returns null when Result is null or not a T, including when Result holds a chained
        /// result.
        /// </summary>
        public T GetResult<T>() where T : class
        {
            if (this.Result != null)
            {
                return this.Result as T;
            }
            
            return default(T);
        }
    }
}
