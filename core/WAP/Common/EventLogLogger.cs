/*
 * Writes messages to the Windows event log through one static EventLog. On first use it is
 * configured from app settings with defaults, under a lock. Each entry is dropped unless its type
 * reaches the configured least callable level. Entries are prefixed with the assembly file
 * version, formatted with any arguments and cut to 32000 characters. Failures fall back to an
 * error entry and then to Trace.
 */
using System.CodeDom;
using System.Data.Common;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.CompilerServices;
using System;

namespace SelbeLix.WAP.Common
{
    public class EventLogLogger
    {
        public EventLogLogger()
        {
        }
        /// <summary>
        /// Set before the configuration attempt, so a failed initialization is not retried on later
        /// calls.
        /// </summary>
        static bool isEventLoggingEnabled = false;
        public static string AppName { get { Initialize(); return appName; } }
        public static string AppSource { get { Initialize(); return appSource; } }
        public static string EventLogName { get { Initialize(); return eventLogName; } }
        private static object syncObject = new object();
        private static string appName;
        private static string appSource;
        private static string eventLogName;
        /// <summary>
        /// Lowest entry type that is still written; IsLoggingAllowed compares each entry against
        /// it.
        /// </summary>
        private static EventLogEntryType leastCallableEntryType;

        private static EventLog eventLog;

        public static void Initialize(string appName, string appSource, string eventLogName)
        {
            EventLogLogger.appName = appName;
            EventLogLogger.appSource = appSource;
            EventLogLogger.eventLogName = eventLogName;
            Initialize();
        }

        /// <summary>
        /// Double-checked locking: the unlocked check keeps the common path fast, and the check
        /// inside the lock stops two threads from both configuring the log.
        /// </summary>
        public static void Initialize()
        {
            if (isEventLoggingEnabled)
                return;

            lock (syncObject)
            {
                if (isEventLoggingEnabled)
                    return;
                isEventLoggingEnabled = true;
                try
                {
                    appName = Utils.TryGetAppSetting("EventLogLogger.AppName", "SelbeLix.WAP.Common");
                    appSource = Utils.TryGetAppSetting("EventLogLogger.AppSource", "SelbeLix.WAP.Common");
                    eventLogName = Utils.TryGetAppSetting("EventLogLogger.AppName", "SelbeLix.WAP.Common");
                    // An unparsable setting falls back to Information, which lets every entry type
                    // through.
                    if (!Enum.TryParse<EventLogEntryType>(Utils.TryGetAppSetting("EventLogLogger.LeastCallableEntryType", "Information"), out leastCallableEntryType))
                        leastCallableEntryType = EventLogEntryType.Information;
                    eventLog = new System.Diagnostics.EventLog { Source = AppSource, Log = EventLogName };
                    var startMessage = string.Format("Initialized EventLogLogger | AppName: {0} , Source: {1} , LogName: {2} , LeastCallableType: {3}", AppName, AppSource, EventLogName, leastCallableEntryType);
                    eventLog.WriteEntry(startMessage, EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // If configuration fails, a fallback log is used so that the failure
                        // itself can still be recorded; errors while doing so are swallowed.
                        eventLog = new EventLog { Source = "__UNHandled_Exception_Initializing_EventLog__", Log = "__UNHandled_Exception_Initializing_EventLog__" };
                        LogError("EventLogLogger initialisation threw error AppName: {0}, Source: {1}, EventLog: {2}, Error: {3}", AppName, AppSource, EventLogName, ex);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Ranks Information and SuccessAudit lowest, then Warning, then Error and FailureAudit.
        /// For example, with a Warning threshold, Information entries are dropped while Warning and
        /// Error entries are written; with Error, only Error and FailureAudit are written.
        /// </summary>
        private static bool IsLoggingAllowed(EventLogEntryType type)
        {
            switch (type)
            {
                case EventLogEntryType.Information:
                case EventLogEntryType.SuccessAudit:
                    return (leastCallableEntryType == EventLogEntryType.Information
                            || leastCallableEntryType == EventLogEntryType.SuccessAudit);
                case EventLogEntryType.Warning:
                    return (leastCallableEntryType == EventLogEntryType.Information
                            || leastCallableEntryType == EventLogEntryType.SuccessAudit
                            || leastCallableEntryType == EventLogEntryType.Warning);

                case EventLogEntryType.Error:
                case EventLogEntryType.FailureAudit:
                    return (leastCallableEntryType == EventLogEntryType.Information
                            || leastCallableEntryType == EventLogEntryType.SuccessAudit
                            || leastCallableEntryType == EventLogEntryType.Warning
                            || leastCallableEntryType == EventLogEntryType.Error
                            || leastCallableEntryType == EventLogEntryType.FailureAudit);

                default:
                    // Any other entry type value is never written.
                    return false;
            }
        }

        /// <summary>
        /// Builds the entry text and writes it. Any failure, including in formatting's
        /// surroundings, writes a generic error entry instead, and if that also fails the exception
        /// goes to Trace.
        /// </summary>
        private static void LogEvent(string message, EventLogEntryType type, object[] args)
        {
            try
            {
                Initialize();
                if (!IsLoggingAllowed(type))
                    return;

                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                string traceMessage = string.Format("[Version: {0}] {1}", version, message);
                string strMessage = traceMessage;
                try
                {
                    // Formats only when args were passed, so a message with literal braces and no
                    // args is written unchanged. A format error is ignored and the unformatted
                    // text is kept.
                    if (args.Length > 0)
                        strMessage = string.Format(traceMessage, args);
                }
                catch { }
                // Caps the text at 32000 characters; longer messages are cut.
                if (strMessage.Length > 32000)
                    strMessage = strMessage.Substring(0, 32000);
                eventLog.WriteEntry(strMessage, type);
            }
            catch (Exception ex)
            {
                try
                {
                    eventLog.WriteEntry("EventLog threw exception. Logging in EventLog", EventLogEntryType.Error);
                }
                catch
                {
                    Trace.TraceError("EventLog threw exception {0}. Logging in System Trace", ex.ToString());
                }
            }
        }

        /// <summary>
        /// The compiler fills in caller member, file path and line, which are appended as " |
        /// Exception Thrown in CallerMember: X , FileName: Y , LineNumber: Z". Because args follows
        /// these optional parameters, passing format arguments needs a named args argument.
        /// </summary>
        public static void LogErrorX(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string fileName = "", [CallerLineNumber] int lineNumber = 0, params object[] args)
        {
            string csLocation = string.Format(" | Exception Thrown in CallerMember: {0} , FileName: {1} , LineNumber: {2}", memberName, fileName, lineNumber);
            if (message == null) message = string.Empty;
            message += csLocation;
            LogEvent(message, EventLogEntryType.Error, args);
        }

        public static void LogError(string message, params object[] args)
        {
            LogEvent(message, EventLogEntryType.Error, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            LogEvent(message, EventLogEntryType.Information, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            LogEvent(message, EventLogEntryType.Warning, args);
        }
    }
}
