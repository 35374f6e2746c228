/*
 * Decides whether an exception, or any exception nested inside it, belongs to a fixed set of types
 * that mark the process as broken rather than a single failed operation. Aggregates are flattened
 * and each inner exception is checked. Otherwise the InnerException chain is checked first,
 * recursively, before the exception's own type is tested.
 */
namespace SelbeLix.WAP.Billing.Common
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Threading;

    public static class ExceptionExtensions
    {
        public static bool IsFatal(this Exception exception)
        {
            var ag = exception as AggregateException;
            return ag != null
                 ? ag.Flatten().InnerExceptions.Any(e => IsFatal(e))
                 : exception.InnerException != null && IsFatal(exception.InnerException)
                 ? true
                 : exception is TypeInitializationException ||
                   exception is AppDomainUnloadedException ||
                   exception is ThreadInterruptedException ||
                   exception is AccessViolationException ||
                   exception is InvalidProgramException ||
                   exception is BadImageFormatException ||
                   exception is StackOverflowException ||
                   exception is ThreadAbortException ||
                   exception is OutOfMemoryException ||
                   exception is SecurityException ||
                   exception is SEHException;
        }
    }
}
