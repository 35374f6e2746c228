using System;

namespace SelbeLix.WAP.Billing.Providers.WHMCS
{
    /// <summary>
    /// Indicates an error occurrned while sending an invoice to WHMCS
    /// </summary>
    public class WHMCSInvoiceSendException : Exception
    {
        /// <summary>
        /// Use when no underlying exception caused the failure.
        /// </summary>
        public WHMCSInvoiceSendException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the failing exception as InnerException so its stack trace survives.
        /// </summary>
        public WHMCSInvoiceSendException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
