/*
 * Provides a non-generic result whose payload is typed as object, with factories that fill in the
 * success flag, code and completion time. StartTime is not set by these factories and keeps its
 * default value.
 */
using System;

namespace SelbeLix.WAP.Billing.Common
{
    public class OperationResult : OperationResult<object>
    {
        public static OperationResult GetSuccess(object result = null, string opName = null, string message = null)
        {
            // Success results always carry MessageCode.Unknown as their code.
            return GetResult(MessageCode.Unknown, true, result, opName, message);
        }

        public static OperationResult GetError(MessageCode code, object result = null, string opName = null, string message = null)
        {
            return GetResult(code, false, result, opName, message);
        }

        public static OperationResult GetResult(MessageCode code, bool isSuccess, object result = null, string opName = null, string message = null)
        {
            return new OperationResult
            {
                IsSuccess = isSuccess,
                ReturnCode = code,
                CompletedTime = DateTime.Now,
                Message = message,
                OperationName = opName,
                Result = result
            };
        }
    }
}
