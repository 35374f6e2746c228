/*
 * Writes error, warning and information entries to the Windows event log through one shared static
 * EventLog. Each property and logging call first runs Initialize, which fills any unset name,
 * source and log from app settings or fixed defaults, builds the EventLog and writes a test entry.
 * If that throws, it switches to the Application log and records the failure there. The
 * three-argument Initialize only shapes the log that gets created if it is called before any other
 * member. Logging calls swallow their own failures, falling back to a generic error entry and then
 * to tracing.
 */
using System;
using System.Diagnostics;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Manages logging in the EventLog
    /// </summary>
    public class EventLogLogger
    {
        #region Variables
        /// <summary>
        /// Set once inside the lock and never reset, so a failed setup is not retried.
        /// </summary>
        private static bool _isInitialized = false;
        private static object _initLock = new object();
        
        private static string _appName;
        private static string _appSource;
        private static string _eventLogName;
        #endregion
        
        #region Properties
        public static string AppName
        {
            get
            {
                EventLogLogger.Initialize();
                return _appName;
            }
        }

        public static string AppSource
        {
            get
            {
                EventLogLogger.Initialize();
                return _appSource;
            }
        }

        public static string EventLogName
        {
            get
            {
                EventLogLogger.Initialize();
                return _eventLogName;
            }
        }
        #endregion

        #region Private variables
        /// <summary>
        /// The logger instance
        /// </summary>
        private static EventLog logger;
        #endregion

        #region Public methods

        /// <summary>
        /// Stores the names and then initializes. If setup has already run, the new names change
        /// what the properties return, but the existing EventLog keeps its earlier source and log.
        /// </summary>
        public static void Initialize(string appName, string appSource, string eventLogName)
        {
            EventLogLogger._appName = appName;
            EventLogLogger._appSource = appSource;
            EventLogLogger._eventLogName = eventLogName;
            
            EventLogLogger.Initialize();
        }

        /// <summary>
        /// Initializes the logger, creating it if necessary
        /// </summary>
        public static void Initialize()
        {
            // already initialized
            if (EventLogLogger._isInitialized)
            {
                return;
            }

            // Double-checked locking: the first check skips the lock on later calls, and this
            // second check stops a thread that waited on the lock from setting up again.
            lock (EventLogLogger._initLock)
            {
                if (EventLogLogger._isInitialized)
                {
                    return;
                }

                // Set before the work because the properties below and LogError in the catch call
                // Initialize again on this thread. The lock is re-entrant, so without this flag
                // those calls would recurse.
                EventLogLogger._isInitialized = true;

                try
                {
                    // Null-coalescing keeps names passed to the three-argument Initialize and
                    // reads settings only for names left unset. The second argument is the value
                    // used when the setting is absent.
                    EventLogLogger._appName = EventLogLogger._appName ?? Utils.TryGetAppSetting("AppName", "SelbeLix.WAP.Common");
                    EventLogLogger._appSource = EventLogLogger._appSource ?? Utils.TryGetAppSetting("AppSource", "Common");
                    EventLogLogger._eventLogName = EventLogLogger._eventLogName ?? Utils.TryGetAppSetting("AppName", "SelbeLix.WAP");

                    EventLogLogger.logger = new EventLog
                    {
                        Source = AppSource,
                        Log = EventLogName
                    };

                    string testMessage = string.Format("{0} - Testing the Event Log Source {1} and Log {2}.", AppName, AppSource, EventLogName);
                    // Writing a test entry here surfaces a bad source or log name during setup,
                    // sending control to the fallback below.
                    EventLogLogger.logger.WriteEntry(testMessage, EventLogEntryType.Information);
                }
                catch (Exception ex)
                {
                    // if there is an exception creating the event log, then try the Application event log.
                    try
                    {
                        EventLogLogger.logger = new EventLog
                        {
                            Source = "Application",
                            Log = "Application"
                        };

                        // Goes through WriteLog, whose own Initialize call returns at once because
                        // the flag is already set.
                        EventLogLogger.LogError("{0} - Exception creating EventLog with App Source {1} and Log {2}. Using Application event log. Error: {3}",
                            AppName, AppSource, EventLogName, ex);
                    }
                    catch
                    {
                        // ignore again
                    }
                }
            }
        }

        /// <summary>
        /// Write log message using generic string.Format method, using the arguments provided
        /// </summary>
        private static void WriteLog(string message, EventLogEntryType type, params object[] args)
        {
            try
            {
                EventLogLogger.Initialize();

                string msgFormatted = message;
                
                try
                {
                    // Formatting runs only when arguments are given, so LogInfo("{0} done", "x")
                    // writes "x done" while LogInfo("{0} done") writes the text unchanged. A
                    // format error also leaves the raw message.
                    if (args.Length > 0)
                    {
                        msgFormatted = string.Format(message, args);
                    }
                }
                catch { }

                // If both EventLog creations failed, logger is null here, and the exception goes
                // to the fallback below, ending in a trace.
                EventLogLogger.logger.WriteEntry(msgFormatted, type);
            }
            catch (Exception ex)
            {
                // if writing the entry fails, try to write a generic error entry, else fall back to tracing.
                try
                {
                    EventLogLogger.logger.WriteEntry("Error writing to event log.", EventLogEntryType.Error);
                }
                catch
                {
                    System.Diagnostics.Trace.TraceError("Error writing to event log.\nException:\n{0}", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Each of these entry points only picks the entry type; formatting and failure handling
        /// happen in WriteLog.
        /// </summary>
        public static void LogError(string message, params object[] args)
        {
            WriteLog(message, EventLogEntryType.Error, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            WriteLog(message, EventLogEntryType.Information, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            WriteLog(message, EventLogEntryType.Warning, args);
        }
        #endregion
    }
}
