/*
 * Adds an extension that walks an exception chain from the outer exception inward.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace SelbeLix.WAP.Common
{
    public static partial class SelbeLixExtensions
    {
        /// <summary>
        /// Yields the exception itself, then each InnerException until one is null; A wrapping B
        /// yields A, then B.
        /// </summary>
        public static IEnumerable<Exception> SelfAndInner(this Exception exception)
        {
            // Because this is an iterator, the null check runs on first enumeration, not when the
            // method is called.
            if (exception == null)
                throw new ArgumentNullException("exception");
            Exception current = exception;
            while (true)
            {
                yield return current;
                current = current.InnerException;
                if (current == null)
                {
                    yield break;
                }
            }
        }
    }
}
