/*
 * Exception carrying a user-facing message plus an optional separate log message and retry flag;
 * Throw builds and throws one in a single call.
 */
using System;

namespace SelbeLix.WAP.Common
{
    public class SelbeLixOpError : Exception
    {
        public SelbeLixOpError(string message)
            : base(message)
        {
        }
        public SelbeLixOpError(string message, string logMessage)
            : base(message)
        {
            this.LogMessage = logMessage;
        }
        public string LogMessage { get; set; }
        public bool IsRetryable { get; set; }

        public static void Throw(string message, string logMessage=null)
        {
            throw new SelbeLixOpError(message, logMessage);
        }
    }
}
