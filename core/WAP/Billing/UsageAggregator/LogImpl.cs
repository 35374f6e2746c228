/*
 * Adapts the static Log calls to the ILog interface by fixing a source string at construction.
 * Each Write method forwards its message and arguments to the matching Log method, tagged with
 * that source.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;


namespace SelbeLix.WAP.Billing.UsageAggregator
{
    class LogImpl : ILog
    {
        /// <summary>
        /// Set only in the constructor and passed unchanged on every forwarded call.
        /// </summary>
        string source;

        public LogImpl(string source)
        {
            this.source = source;
        }

        public void WriteDebug(string message, params object[] args)
        {
            Log.WriteDebug(this.source, message, args);
        }


        public void WriteInfo(string message, params object[] args)
        {
            Log.WriteInfo(this.source, message, args);
        }


        public void WriteError(string message, params object[] args)
        {
            Log.WriteError(this.source, message, args);
        }


        public void WriteWarning(string message, params object[] args)
        {
            Log.WriteWarning(this.source, message, args);
        }
    }
}
