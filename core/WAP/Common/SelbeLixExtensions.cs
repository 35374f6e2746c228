using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Common
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Threading;

    /// <summary>
    /// Extensions to .NET classes for interop with PelleVio products.
    /// </summary>
    public static partial class SelbeLixExtensions
    {
        /// <summary>
        /// Shuffles the elements of a List
        /// </summary>
        /// <typeparam name="T">The type of List element</typeparam>
        /// <param name="list">The list to be shuffled</param>
        public static void Shuffle<T>(this IList<T> list)
        {
            // Fisher–Yates shuffle: walking n down from the end, each position swaps with a random
            // index in [0, n]. For 3 items, n=2 picks k in 0..2, then n=1 picks k in 0..1. Lists
            // of zero or one item stay unchanged.
            int n = list.Count;

            while (n > 1)
            {
                n--;
                int k = ThreadSafeRandom.ThisThreadsRandom.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Trims the values of a date to the passed number of ticks.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="roundTicks">The round ticks.</param>
        /// <returns></returns>
        public static DateTime Trim(this Nullable<DateTime> date, long roundTicks)
        {
            // A null date is treated as SqlDateTime.MinValue before trimming.
            DateTime trimmedDateTime = SqlDateTime.MinValue.Value;
            if (date.HasValue)
            {
                trimmedDateTime = date.Value;
            }
            // Rounds down to a whole multiple of roundTicks; with TimeSpan.TicksPerSecond,
            // 12:00:05.7 becomes 12:00:05. A roundTicks of zero throws DivideByZeroException, and
            // the result's Kind is always Unspecified.
            return new DateTime(trimmedDateTime.Ticks - (trimmedDateTime.Ticks % roundTicks));
        }

        /// <summary>
        /// Trims the values of a date to the passed number of ticks.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="roundTicks">The round ticks.</param>
        /// <returns></returns>
        public static DateTime Trim(this DateTime date, long roundTicks)
        {
            // Same rounding as above: Kind is dropped and a zero roundTicks throws.
            return new DateTime(date.Ticks - (date.Ticks % roundTicks));
        }

        /// <summary>
        /// Converts the passed local datetime to UTC time and returns it.
        /// </summary>
        /// <param name="datetime">The local datetime to convert.</param>
        /// <returns></returns>
        public static DateTime? LocalTimeToUtcTime(this DateTime? datetime)
        {
            if (!datetime.HasValue)
                return null;

            return LocalTimeToUtcTime(datetime.Value);
        }

        /// <summary>
        /// Converts the passed local datetime to UTC time and returns it.
        /// </summary>
        /// <param name="datetime">The local datetime to convert.</param>
        /// <returns></returns>
        public static DateTime LocalTimeToUtcTime(this DateTime datetime)
        {
            // Kind is forced to Local first, so the value is read as local time whatever Kind it
            // arrived with.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(datetime, DateTimeKind.Local));
        }

        /// <summary>
        /// Sets the Kind of the passed nullable datetime to UTC and returns it (no UTC conversions done)
        /// </summary>
        /// <param name="datetime">The datetime.</param>
        /// <returns></returns>
        public static DateTime? ConsiderAsUtcTime(this DateTime? datetime)
        {
            if (!datetime.HasValue)
                return null;

            return ConsiderAsUtcTime(datetime.Value);
        }

        /// <summary>
        /// Sets the Kind of the passed datetime to UTC and returns it (no UTC conversions done)
        /// </summary>
        /// <param name="datetime">The datetime.</param>
        /// <returns></returns>
        public static DateTime ConsiderAsUtcTime(this DateTime datetime)
        {
            // Only Kind changes; the ticks stay as they are.
            return DateTime.SpecifyKind(datetime, DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns the passed UTC datetime unchanged for display.
        /// </summary>
        /// <param name="datetime">The datetime.</param>
        /// <returns></returns>
        public static DateTime UtcToUITime(this DateTime datetime)
        {
            // Returns the value unchanged, including its Kind.
            return datetime;
        }

        /// <summary>
        /// Set the UTC Kind to datetime to denote datetime is in UTC and return nullable datetime.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static DateTime? AdjustDateTimeForUI(this DateTime x)
        {
            // Both DateTime.MinValue and SqlDateTime.MinValue stand for no value and become null.
            if (x == DateTime.MinValue || x == SqlDateTime.MinValue.Value)
                return null;
            return DateTime.SpecifyKind(x, DateTimeKind.Utc);
        }

        /// <summary>
        /// No-op overload that can be used to suppress warnings and/or errors
        /// about calling methods returning <see cref="Task"/> without waiting
        /// or using <c>await</c>.
        /// </summary>
        /// <param name="task"></param>
        public static void NoWait(this Task task)
        {
        }

        /// <summary>
        /// Determines whether an exception should never be handled because it is too drastic to handle.
        /// </summary>
        /// <param name="exception">The exception that would be a candidate for handling.</param>
        /// <returns>Value indicating whether the exception should be rethrown immediately, rather than handled.</returns>
        /// <remarks>
        /// A good resource that talks about several guidelines for exception handling:
        /// http://blogs.msdn.com/dotnetinterop/archive/2008/03/04/cross-post-changes-to-exception-filters-in-visual-basic.aspx.
        ///    The ExceptionFilter.ReThrowOnFatal method is useful to demonstrate how Visual Basic users can adopt point
        ///    #4 of the 4 guidelines above (source: http://support.microsoft.com/kb/317844).
        /// The VSTS STeam includes a well-maintained set of FxCop rules that help ensure code that puts far too much in a try...catch,
        /// or large block of code that could throw an unrecoverable exception in a try...catch.
        /// </remarks>
        public static void ThrowIfFatal(this Exception exception)
        {
            // A null exception passes through. A fatal one is thrown from here, so its stack trace
            // starts at this method.
            if (exception != null && exception.IsFatal())
            {
                throw exception;
            }
        }

        /// <summary>
        /// Determines whether an exception should never be handled because it is too drastic to handle.
        /// </summary>
        /// <param name="exception">The exception that would be a candidate for handling.</param>
        /// <returns>Value indicating whether the exception should be rethrown immediately, rather than handled.</returns>
        /// <remarks>
        /// A good resource that talks about several guidelines for exception handling:
        /// http://blogs.msdn.com/dotnetinterop/archive/2008/03/04/cross-post-changes-to-exception-filters-in-visual-basic.aspx.
        ///    The ExceptionFilter.ReThrowOnFatal method is useful to demonstrate how Visual Basic users can adopt point
        ///    #4 of the 4 guidelines above (source: http://support.microsoft.com/kb/317844).
        /// The VSTS STeam includes a well-maintained set of FxCop rules that help ensure code that puts far too much in a try...catch,
        /// or large block of code that could throw an unrecoverable exception in a try...catch.
        /// </remarks>
        public static bool IsFatal(this Exception exception)
        {
            // More content at reference above.
            AggregateException aggregateException = exception as AggregateException;
            // An AggregateException is fatal when any exception inside it is; Flatten unwraps
            // nested aggregates first.
            if (aggregateException != null)
            {
                return aggregateException.Flatten().InnerExceptions.Any(
                    innerException => innerException.IsFatal());
            }

            // Recurses down the InnerException chain. The argument must not be null; ThrowIfFatal
            // checks that before calling.
            if (exception.InnerException != null && exception.InnerException.IsFatal())
            {
                return true;
            }

            // The is checks also match subclasses of these types.
            return exception is StackOverflowException
                   || exception is OutOfMemoryException
                   || exception is ThreadAbortException
                   || exception is AccessViolationException
                   || exception is SecurityException
                   || exception is SEHException
                   || exception is TypeInitializationException
                   || exception is AppDomainUnloadedException
                   || exception is ThreadInterruptedException
                   || exception is BadImageFormatException
                   || exception is InvalidProgramException;
        }

        /// <summary>
        /// Sets headers of instance of HttpClient for basic authentication with the given credentials
        /// </summary>
        /// <param name="httpClient">HttpClient instance</param>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        public static void ConfigureBasicAuthentication(this HttpClient httpClient, string username, string password)
        {
            // Basic scheme: "user:password" as UTF-8, then Base64. For user "a" and password "b"
            // the value is "YTpi". A null name or password is formatted as empty text.
            string encodedUsernameAndPassowrd = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture,"{0}:{1}", username, password)));
            // Replaces any earlier Authorization header for every later request sent by this
            // client.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedUsernameAndPassowrd);
        }

        public static string FormatCurrentCulture(this string format,
            params object[] args)
        {
            return String.Format(CultureInfo.CurrentCulture, format, args);
        }

        public static string FormatInvariantCulture(this string format,
            params object[] args)
        {
            return String.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Yields the exception itself first, then each InnerException in turn; null yields
        /// nothing. Only the single InnerException is followed, so the other exceptions inside an
        /// AggregateException are not visited.
        /// </summary>
        public static IEnumerable<Exception> FlattenHierarchy(this Exception ex)
        {
            var currentException = ex;
            while (currentException != null)
            {
                yield return currentException;
                currentException = currentException.InnerException;
            }
        }

        /// <summary>
        /// A null array counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty(this Array array)
        {
            return array == null || array.Length == 0;
        }
        public static bool IsNotNullOrEmpty(this Array array)
        {
            return ! array.IsNullOrEmpty();
        }
    }
}
