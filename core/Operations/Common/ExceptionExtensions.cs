/*
 * Builds a plain Exception whose message is the format string filled with the given arguments.
 */
using System;

namespace SelbeLix.Operations.Common
{
    public static class ExceptionExtensions
    {
        public static Exception Create(string message, params object[] p)
        {
            return new Exception(string.Format(message, p));
        }
    }
}
