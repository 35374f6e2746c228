/*
 * Forwards ILogWriter calls to the static Log class, always under the source name
 * CspUsageProcessor. Each level has a plain overload and a step overload that puts the step name
 * in front of the message.
 */
namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class TrisulLogWriter : ILogWriter
    {
        public void WriteDebug(string message, params object[] args)
        {
            Log.WriteDebug("CspUsageProcessor", message, args);
        }

        public void WriteDebug(string step, string message, params object[] args)
        {
            // The prefix is joined before Log is called. For example, step "Fetch" with message
            // "got {0}" is sent as "Fetch : got {0}" with the original args.
            Log.WriteDebug("CspUsageProcessor", step + " : " + message, args);
        }

        public void WriteError(string message, params object[] args)
        {
            Log.WriteError("CspUsageProcessor", message, args);
        }

        public void WriteError(string step, string message, params object[] args)
        {
            Log.WriteError("CspUsageProcessor", step + " : " + message, args);
        }

        public void WriteInfo(string message, params object[] args)
        {
            Log.WriteInfo("CspUsageProcessor", message, args);
        }

        public void WriteInfo(string step, string message, params object[] args)
        {
            Log.WriteInfo("CspUsageProcessor", step + " : " + message, args);
        }

        public void WriteWarning(string message, params object[] args)
        {
            Log.WriteWarning("CspUsageProcessor", message, args);
        }

        public void WriteWarning(string step, string message, params object[] args)
        {
            Log.WriteWarning("CspUsageProcessor", step + " : " + message, args);
        }
    }
}
