namespace SelbeLix.WAP.Billing.AgentService
{
    using System;

    /// <summary>
    /// Logger for the Billing Agent Service.
    /// Writes all messages to the Application event log.
    /// </summary>
    public class AgentEventLogger : SelbeLix.Billing.Contracts.ILog
    {
        /// <summary>
        /// Writes a debug message.
        /// </summary>
        /// <param name="message">Message string (may contain formatting) to write.</param>
        /// <param name="args">List of arguments to inject into the formatted string.</param>
        public void WriteDebug(String message, params object[] args)
        {
            // Debug messages go to the Information level because the event log has no debug entry
            // type. String.Format throws FormatException when the message has braces that do not
            // match args. Callers that pass literal text containing braces must escape them as
            // doubled braces.
            System.Diagnostics.EventLog.WriteEntry("Application", String.Format(message, args), System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes an error message.
        /// </summary>
        /// <param name="message">Message string (may contain formatting) to write.</param>
        /// <param name="args">List of arguments to inject into the formatted string.</param>
        public void WriteError(String message, params object[] args)
        {
            // Every method writes under the "Application" source. Unlike Program, nothing here
            // uses the "SelbeLix.WAP.Billing.Core" source that the registerlog mode creates.
            System.Diagnostics.EventLog.WriteEntry("Application", String.Format(message, args), System.Diagnostics.EventLogEntryType.Error);
        }

        /// <summary>
        /// Writes an informational message.
        /// </summary>
        /// <param name="message">Message string (may contain formatting) to write.</param>
        /// <param name="args">List of arguments to inject into the formatted string.</param>
        public void WriteInfo(String message, params object[] args)
        {
            System.Diagnostics.EventLog.WriteEntry("Application", String.Format(message, args), System.Diagnostics.EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes a warning message.
        /// </summary>
        /// <param name="message">Message string (may contain formatting) to write.</param>
        /// <param name="args">List of arguments to inject into the formatted string.</param>
        public void WriteWarning(String message, params object[] args)
        {
            System.Diagnostics.EventLog.WriteEntry("Application", String.Format(message, args), System.Diagnostics.EventLogEntryType.Warning);
        }
    }
}
