/*
 * Builds a plain Exception whose message fills a composite format string from the arguments.
 */
using System;

namespace SelbeLix.Infra.Operations.Common
{
    public static class ExceptionExtensions
    {
        public static Exception Create(string message, params object[] p)
        {
            return new Exception(string.Format(message, p));
        }
    }
}
