/*
 * Base result envelope for API calls: a success flag, a message and optional exception text.
 * GetErrorResponse builds a failed one.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    using System;


    public class APIResponse
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public string Exception { get; set; }

        public static APIResponse GetErrorResponse(string message, string exception = null)
        {
            return new APIResponse { IsSuccess = false, Message = message, Exception = exception };
        }
    }
}
