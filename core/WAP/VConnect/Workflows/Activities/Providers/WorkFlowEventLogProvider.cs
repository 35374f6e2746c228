/*
 * Implements the workflow log provider by forwarding each call to EventLogLogger, prefixing every
 * message with a fixed label and a line break.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Workflows.Activities.Providers
{
    public class WorkFlowEventLogProvider : Trisul.Workflows.Contracts.Providers.ILogProvider
    {
        const string _logPrefix = "WorkFlows EventLog";

        public WorkFlowEventLogProvider()
        {
        }

        /// <summary>
        /// Member name, file path and line are filled in from the call site unless passed
        /// explicitly, and they are forwarded unchanged.
        /// </summary>
        public void LogErrorX(string message, [CallerMemberName]string memberName = "", [CallerFilePath]string fileName = "", [CallerLineNumber]int lineNumber = 0, params object[] args)
        {
            message = $"{_logPrefix} \n {message}";
            EventLogLogger.LogErrorX(message, memberName, fileName, lineNumber, args);
        }

        public void LogError(string message, params object[] args)
        {
            message = $"{_logPrefix} \n {message}";
            // The caller's args array is nested as the second element after the entry type rather
            // than spread, so EventLogLogger receives exactly two arguments.
            args =  new object[] { EventLogEntryType.Error, args };
            EventLogLogger.LogError(message, args);
        }
        

        public void LogInfo(string message, params object[] args)
        {
            message = $"{_logPrefix} \n {message}";
            args = new object[] { EventLogEntryType.Information, args};
            EventLogLogger.LogInfo(message, args);
        }

        public void LogWarning(string message, params object[] args)
        {
            message = $"{_logPrefix} \n {message}";
            args = new object[] { EventLogEntryType.Warning, args };
            EventLogLogger.LogWarning(message, args);
        }
    }
}
