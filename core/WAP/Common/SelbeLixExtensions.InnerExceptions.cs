using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Exception extensions for getting exception information.
    /// </summary>
    public static partial class SelbeLixExtensions
    {
        #region Public methods

        /// <summary>
        /// Allows iterating over the exception and all of it's inner exceptions.
        /// </summary>
        public static IEnumerable<Exception> InnerExceptions(this Exception exception)
        {
            // Because this is an iterator, the null check runs only when enumeration starts, not
            // when the method is called.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            Exception currentException = exception;

            while (currentException != null)
            {
                // The outer exception comes first, then each InnerException in turn; only this
                // single chain is followed.
                yield return currentException;
                currentException = currentException.InnerException;
            }
        }

        #endregion
    }
}
