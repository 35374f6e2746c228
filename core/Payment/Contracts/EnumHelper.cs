/*
 * Defines numerically ordered log levels and event source names built from one prefix, such as
 * SelbeLix.WAP.Billing.Core.
 */
namespace SelbeLix.Payment.Contracts
{
    public enum LogLevel
    {
        None = 0,
        Debug = 10,
        Information = 20,
        Warning = 30,
        Error = 40
    }

    public static class LogSourceConstants
    {
        public const string SourcePrefix = "SelbeLix.WAP.Billing";
        public const string Core = SourcePrefix + ".Core";
        public const string Payments = SourcePrefix + ".Payments";
    }
}
