/*
 * Severity levels spaced by ten, with Verbose and Info as aliases.
 */
namespace SelbeLix.WAP.Billing.Common
{
    public enum LogLevel
    {
        None,
        Debug = 10,
        Verbose = Debug,
        Information = 20,
        Info = Information,
        Warning = 30,
        Error = 40
    }
}
