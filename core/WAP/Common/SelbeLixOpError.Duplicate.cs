/*
 * Exception that carries a message together with an optional, separate LogMessage. The static
 * Throw helper always throws, so callers can raise it in one statement, for example
 * SelbeLixOpError.Throw("Plan not found", details).
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SelbeLix.WAP.Common
{
    public class SelbeLixOpError : Exception
    {
        public String LogMessage { get; set; }
        public SelbeLixOpError(string message):base(message)
        {
        }

        public SelbeLixOpError(string message, string logMessage)
            : base(message)
        {
            LogMessage = logMessage;
        }

        public static void Throw(string message, string logMessage = null)
        {
            throw new SelbeLixOpError(message, logMessage);
        }
    }
}
