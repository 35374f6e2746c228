/*
 * Yields the given exception first, then each nested InnerException in turn, stopping at the first
 * null.
 */
using System;
using System.Collections.Generic;
namespace SelbeLix.WAP.Common
{
    public static partial class SelbeLixExtensions
    {
        public static IEnumerable <Exception> CaGetInnerExceptions(this Exception exception)
        {
            // Because this is an iterator, the null check runs only when enumeration begins, not
            // at the call.
            if (exception == null)
            {
                throw new ArgumentNullException();
            }
            while (exception != null)
            {
                yield return exception;
                exception = exception.InnerException;
            }
        }
    }
}
