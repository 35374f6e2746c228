using System;

namespace SelbeLix.Csp.Common.Exceptions
{
    /// <summary>
    /// A Partner Center operation the partner center refused (for example an upgrade with errors).
    /// </summary>
    public class CspException : Exception
    {
        public CspException(string message) : base(message)
        {
        }

        public CspException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
