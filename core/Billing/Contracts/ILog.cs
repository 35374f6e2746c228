/*
 * Logging contract with debug, info, error and warning levels, each taking a message and a params
 * argument array.
 */
namespace SelbeLix.Billing.Contracts
{
    public interface ILog
    {
        void WriteDebug(string message, params object[] args);
        void WriteInfo(string message, params object[] args);
        void WriteError(string message, params object[] args);
        void WriteWarning(string message, params object[] args);
    }
}
