/*
 * Writes messages to the Windows event log named SelbeLix-WAP-Billing, filtered by a process-wide
 * LogLevel threshold read once from the LogLevel app setting. The public write methods check the
 * threshold, and WriteEntry then formats the message, caps its length and writes it through an
 * EventLog cached per source. Sources are created on first use, and failures fall back to the Core
 * source or to DefaultLog. Errors raised while logging are reported to the Application log instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using SelbeLix.Infra.Common;
using SelbeLix.WAP.Common;

namespace SelbeLix.Payment.Contracts
{
    public static class Log
    {
        public const string EventLogName = "SelbeLix-WAP-Billing";
        public const string EventLogSource = LogSourceConstants.Core;
        public const int MaxMessageLength = 30000;
        private static readonly EventLog DefaultLog;

        /// <summary>
        /// Cache of EventLog objects keyed by fully prefixed source name; entries are only ever
        /// added.
        /// </summary>
        private static readonly Dictionary<string, EventLog> logs;

        /// <summary>
        /// Public and writable, so callers can change the threshold at run time; a level passes
        /// when it is at or above it, e.g. with Error (40) even Warning (30) is dropped.
        /// </summary>
        public static LogLevel LogLevel;


        static Log()
        {
            DefaultLog = new EventLog(Log.EventLogName, "localhost", Log.EventLogSource);
            logs = new Dictionary<string, EventLog>();

            // A missing setting yields null, which TryParse rejects; parsing ignores case, so
            // "error" works.
            string initialLogLevel = ConfigurationManager.AppSettings["LogLevel"];
            // The configured threshold is used when it names a level; otherwise it starts at
            // Warning, so Debug and Information entries are dropped until LogLevel is lowered.
            LogLevel parsedLevel;
            LogLevel = Enum.TryParse(initialLogLevel, true, out parsedLevel) ? parsedLevel : LogLevel.Warning;
        }

        /// <summary>
        /// Returns the cached EventLog for a source, creating the event source on first use; it
        /// does not throw, returning DefaultLog on any failure.
        /// </summary>
        private static EventLog GetOrCreateLog(string source)
        {
            try
            {
                // Unprefixed names are qualified, so "Payments" becomes
                // "SelbeLix.WAP.Billing.Payments". A null source throws here and ends in the outer
                // catch.
                if (!source.StartsWith(LogSourceConstants.SourcePrefix))
                {
                    source = LogSourceConstants.SourcePrefix + "." + source;
                }

                // Creating an event source usually needs administrative rights, so this can fail;
                // the catch then warns in the Application log and redirects the entry to the Core
                // source.
                if (!logs.ContainsKey(source))
                {
                    try
                    {
                        if (!EventLog.SourceExists(source))
                        {
                            EventLog.CreateEventSource(source, EventLogName);
                        }
                    }
                    catch (Exception e)
                    {
                        string errorMessage = string.Format("Error creating event source {0}.\nException: {1}", source, e);
                        EventLog.WriteEntry("Application", errorMessage, EventLogEntryType.Warning);
                        // The failed name is not cached, so each later call with it tries creation
                        // again before falling back.
                        source = EventLogSource;
                    }
                }

                // Checked again because source may now be the Core fallback, which can already be
                // cached.
                if (!logs.ContainsKey(source))
                {
                    EventLog newLog = new EventLog(Log.EventLogName, "localhost", source);
                    logs.Add(source, newLog);
                }
                return logs[source];
            }
            catch (Exception e)
            {
                string errorMessage = string.Format("Error getting or creating event log for source {0}.\nException: {1}", source, e);
                EventLog.WriteEntry("Application", errorMessage, EventLogEntryType.Error);

                return DefaultLog;
            }
        }

        /// <summary>
        /// Debug entries use the Information entry type, since EventLogEntryType has no debug
        /// value.
        /// </summary>
        public static void WriteDebug(string source, string message, params object[] args)
        {
            if (LogLevel <= LogLevel.Debug)
            {
                WriteEntry(source, message, EventLogEntryType.Information, args);
            }
        }

        public static void WriteInfo(string source, string message, params object[] args)
        {
            if (LogLevel <= LogLevel.Information)
            {
                WriteEntry(source, message, EventLogEntryType.Information, args);
            }
        }

        public static void WriteError(string source, string message, params object[] args)
        {
            if (LogLevel <= LogLevel.Error)
            {
                WriteEntry(source, message, EventLogEntryType.Error, args);
            }
        }

        public static void WriteWarning(string source, string message, params object[] args)
        {
            if (LogLevel <= LogLevel.Warning)
            {
                WriteEntry(source, message, EventLogEntryType.Warning, args);
            }
        }

        /// <summary>
        /// A level below the threshold returns early; LogLevel.None or an undefined value matches
        /// no case and writes nothing.
        /// </summary>
        public static void Write(string source, LogLevel level, string message, params object[] args)
        {
            if (LogLevel > level)
                return;

            switch (level)
            {
                case LogLevel.Debug:
                    WriteDebug(source, message, args);
                    break;

                case LogLevel.Information:
                    WriteInfo(source, message, args);
                    break;

                case LogLevel.Warning:
                    WriteWarning(source, message, args);
                    break;

                case LogLevel.Error:
                    WriteError(source, message, args);
                    break;
            }
        }

        /// <summary>
        /// Does no LogLevel check, so direct callers bypass filtering. Every entry uses event ID 1,
        /// and if formatting or writing throws, the raw message is truncated and reported to the
        /// Application log with the exception.
        /// </summary>
        public static void WriteEntry(string source, string message, EventLogEntryType eventLogType, params object[] args)
        {
            try
            {
                var finalMessage = GetTruncatedMessage(GetMessage(message, args));
                GetOrCreateLog(source).WriteEntry(finalMessage, eventLogType, 1);
            }
            catch (Exception e)
            {
                string errorMessage = string.Format("Exception occurred when logging a message to Event Log '{0}'.\nException:\n{1}\n----------------\nMessage to be logged:\n{2}", EventLogSource, e, GetTruncatedMessage(message));
                EventLog.WriteEntry("Application", errorMessage, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// A 30005-character message keeps its first 30000 characters plus "... (truncated)", 30015
        /// in all; null and shorter text pass through unchanged.
        /// </summary>
        private static string GetTruncatedMessage(string finalMessage)
        {
            if (finalMessage != null && finalMessage.Length > MaxMessageLength)
            {
                return finalMessage.Substring(0, MaxMessageLength) + "... (truncated)";
            }

            return finalMessage;
        }

        /// <summary>
        /// Created for unit testing. Only for internal use in this assembly
        /// </summary>
        /// <param name="source"></param>
        internal static void CreateEventSource(string source)
        {
            EventLog.CreateEventSource(source, EventLogName);
        }

        public static string GetMessage(string message, object[] args)
        {
            //Prevents exception being throw when the string contains '{' and the FormatCurrentCulture method is called
            if (args == null || args.Length == 0)
            {
                return message;
            }

            // If formatting throws, the raw text is returned with a prefix so logging carries on.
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
}
