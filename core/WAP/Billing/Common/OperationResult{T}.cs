/*
 * Holds the outcome of one operation: its success flag, code, message, typed payload and start and
 * completion times. The static factories stamp CompletedTime with local DateTime.Now and copy the
 * caller's start time, so the gap between the two gives the operation's duration. The class
 * constraint on T lets the payload default to null when no result is passed.
 */
using System;

namespace SelbeLix.WAP.Billing.Common
{
    public class OperationResult<T> where T : class
    {
        public string OperationName { get; set; }

        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public MessageCode ReturnCode { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime CompletedTime { get; set; }

        public T Result { get; set; }

        public static OperationResult<T> GetSuccess(DateTime start, T result = null, string opName = null, string message = null)
        {
            // Successes get MessageCode.Unknown, so callers tell success from failure by
            // IsSuccess, not by the code.
            return OperationResult<T>.GetResult(MessageCode.Unknown, start, true, result, opName, message);
        }

        public static OperationResult<T> GetError(MessageCode code, DateTime start, T result = null, string opName = null, string message = null)
        {
            return OperationResult<T>.GetResult(code, start, false, result, opName, message);
        }

        public static OperationResult<T> GetResult(MessageCode code, DateTime start, bool isSuccess, T result = null, string opName = null, string message = null)
        {
            return new OperationResult<T>
            {
                IsSuccess = isSuccess,
                ReturnCode = code,
                StartTime = start,
                CompletedTime = DateTime.Now,
                Message = message,
                OperationName = opName,
                Result = result
            };
        }
    }
}
