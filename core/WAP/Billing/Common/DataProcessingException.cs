using System;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// A usage or pricing record could not be processed. IsRetriable tells the processor whether
    /// the batch may be tried again (true unless the thrower says otherwise).
    /// </summary>
    public class DataProcessingException : Exception
    {
        public bool IsRetriable { get; private set; }

        public DataProcessingException(string message) : this(message, null)
        {
        }

        public DataProcessingException(string message, Exception innerException) : base(message, innerException)
        {
            IsRetriable = true;
        }

        public DataProcessingException(bool isRetriable, string format, params object[] args)
            : base(Log.GetMessage(format, args))
        {
            IsRetriable = isRetriable;
        }
    }
}
