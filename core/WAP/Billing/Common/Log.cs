using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// The billing libraries' log: entries at or above LogLevel go to the "SelbeLix-WAP-Billing"
    /// event log under the given source (prefixed with LogSourceConstants.SourcePrefix), and also
    /// to Writer when one is set (the agent sets the console in command-line mode, together with
    /// IsSkipWritingToEventLog).
    /// </summary>
    public static class Log
    {
        public const string EventLogName = "SelbeLix-WAP-Billing";
        public const string EventLogSource = LogSourceConstants.Core;
        public const int MaxMessageLength = 30000;

        private static readonly Dictionary<string, EventLog> logs = new Dictionary<string, EventLog>();
        private static readonly object sync = new object();

        public static LogLevel LogLevel = LogLevel.Warning;

        public static TextWriter Writer;

        public static bool IsSkipWritingToEventLog;

        public static void WriteDebug(string source, string message, params object[] args)
        {
            Write(source, LogLevel.Debug, message, args);
        }

        public static void WriteInfo(string source, string message, params object[] args)
        {
            Write(source, LogLevel.Information, message, args);
        }

        public static void WriteWarning(string source, string message, params object[] args)
        {
            Write(source, LogLevel.Warning, message, args);
        }

        public static void WriteError(string source, string message, params object[] args)
        {
            Write(source, LogLevel.Error, message, args);
        }

        public static void Write(string source, LogLevel level, string message, params object[] args)
        {
            if (level == LogLevel.None || LogLevel > level)
            {
                return;
            }

            var finalMessage = GetMessage(message, args);
            if (finalMessage != null && finalMessage.Length > MaxMessageLength)
            {
                finalMessage = finalMessage.Substring(0, MaxMessageLength) + "... (truncated)";
            }

            var writer = Writer;
            if (writer != null)
            {
                lock (sync)
                {
                    writer.WriteLine("{0:u} {1} [{2}] {3}", DateTime.UtcNow, level, source, finalMessage);
                    writer.Flush();
                }
            }

            if (IsSkipWritingToEventLog)
            {
                return;
            }

            try
            {
                // The event log has no debug type: debug entries are written as information.
                var entryType = level == LogLevel.Error ? EventLogEntryType.Error
                    : level == LogLevel.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
                GetOrCreateLog(source).WriteEntry(finalMessage, entryType, 1);
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not write to event log '{0}': {1}\nMessage: {2}", EventLogName, e.Message, finalMessage);
            }
        }

        private static EventLog GetOrCreateLog(string source)
        {
            source = string.IsNullOrEmpty(source) ? EventLogSource : source;
            if (!source.StartsWith(LogSourceConstants.SourcePrefix, StringComparison.Ordinal))
            {
                source = LogSourceConstants.SourcePrefix + "." + source;
            }

            lock (sync)
            {
                EventLog log;
                if (!logs.TryGetValue(source, out log))
                {
                    try
                    {
                        if (!EventLog.SourceExists(source))
                        {
                            EventLog.CreateEventSource(source, EventLogName);
                        }
                    }
                    catch (Exception)
                    {
                        // Creating a source needs administrative rights; the core source is used then.
                        source = EventLogSource;
                    }
                    log = new EventLog(EventLogName, ".", source);
                    logs[source] = log;
                }
                return log;
            }
        }

        /// <summary>
        /// Formats the message with the arguments; a message without arguments is kept as given
        /// (it may hold braces), one that does not format is returned marked as unformatted.
        /// </summary>
        public static string GetMessage(string message, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }

            try
            {
                return message.FormatCurrentCulture(args);
            }
            catch
            {
                return "Unformatted message: " + message;
            }
        }
    }

    /// <summary>
    /// The log levels under the name some callers use.
    /// </summary>
    public static class LogLevelEnum
    {
        public const LogLevel None = LogLevel.None;
        public const LogLevel Debug = LogLevel.Debug;
        public const LogLevel Information = LogLevel.Information;
        public const LogLevel Warning = LogLevel.Warning;
        public const LogLevel Error = LogLevel.Error;
    }
}
