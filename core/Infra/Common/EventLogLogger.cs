using System;
using System.Diagnostics;
using System.Threading;

namespace SelbeLix.Infra.Common
{
	public class EventLogLogger
	{
		private static string _appName;
		private static string _appSource;
		private static string _eventLogName;
		private static EventLog logger;
        private static bool _isLogToDebugOut;

        /// <summary>
		/// .Net AppName e.g.: .Net App
        /// </summary>
		public static string AppName
		{
			get
			{
                Initialize();
                return _appName;
			}
		}

        /// <summary>
		/// Event log application source
        /// </summary>
        public static string AppSource
        {
            get
			{
                Initialize();
                return _appSource;
			}
		}

        /// <summary>
		/// Logger Event log e.g.: .Net App
        /// </summary>
        public static string EventLogName
        {
            get
			{
                Initialize();
                return _eventLogName;
			}
		}

        /// <summary>
        /// Logger initialized. Checked inside Initialize
        /// </summary>
        private static bool _isInitialized = false;

        /// <summary>
        /// Lock used while initializing the logger.
        /// </summary>
        private static Object _initLock = new Object();

		/// <summary>
		/// Initializes the logger with optional parameters.
		/// </summary>
		/// <param name="appName">Application name for the log. Optional.</param>
		/// <param name="appSource">Application source for the log. Optional.</param>
		/// <param name="eventLogName">EventLogName for the log. Optional.</param>
		public static void Initialize(string appName, string appSource, string eventLogName)
		{
			// These values are replaced by the app settings read in Initialize() unless the logger
			// is already initialized or IsLogToDebugOut is set.
			_appName = appName;
			_appSource = appSource;
			_eventLogName = eventLogName;
			
			Initialize();
		}

        /// <summary>
        /// Writes messages to the debug output instead of the event log. Should be used in debug only.
        /// </summary>
        public static bool IsLogToDebugOut
        {
            get { return _isLogToDebugOut; }
            set { _isLogToDebugOut = value; }
        }

		/// <summary>
		/// Double-checked: the unlocked test skips the lock once initialized, and the second test
		/// inside the lock stops two threads from both initializing.
		/// </summary>
		public static void Initialize()
		{
		    if (_isInitialized)
				return;

            lock (_initLock)
            {
                if (_isInitialized)
                    return;
                // The flag is set before any work because the fallback calls LogError, which calls
                // Initialize again on the same thread. The lock is re-entrant, so without the flag
                // first this would recurse.
                _isInitialized = true;

				// With debug output on, no EventLog is created and logger stays null. Turning
				// debug output off later does not create one.
				if (IsLogToDebugOut)
					return;

				try
				{
					_appName = Utils.TryGetAppSetting("AppName", "SelbeLix.Infra.Common");
					_appSource = Utils.TryGetAppSetting("AppSource", "Common");
					_eventLogName = Utils.TryGetAppSetting("AppName", "SelbeLix.WAP");
					
					// The property getters call Initialize, which returns at once here because the
					// flag is already set.
					logger = new EventLog { Source = AppSource, Log = EventLogName };
					var test = string.Format("{0} - Testing the Event Log Source {1} and Log {2}.", AppName, AppSource, EventLogName);
					// A test entry is written so a bad source or log fails now and the Application
					// fallback is chosen.
					logger.WriteEntry(test, EventLogEntryType.Information);
				}
				catch (Exception e)
				{
					// Hack to write when we cannot create the file source
					try
					{
						// We will use application for compatibility in old boxes
						logger = new EventLog { Source = "Application", Log = "Application" };
						// Only the first exception is reported. Failures in the fallback are
						// swallowed and leave logger as created.
						LogError("{0} - Exception creating EventLog with App Source {1} and Log {2}. Using Application event log. Error: {3}",
							AppName, AppSource, EventLogName, e);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Never throws to callers. Formatting, length and write failures all end in a fallback.
		/// </summary>
		private static void WriteLog(string message, EventLogEntryType type, params object[] args)
		{
			try
			{
				Initialize();
				string entryMessage = message;

				// We wil ignore format errors
				try
				{
					// With no args the message is written verbatim, so braces in it need no
					// escaping.
					if (args.Length > 0)
						entryMessage = string.Format(message, args);
				}
				catch { }

				// We cannot have messages bigger than 32766
				if (entryMessage.Length > 32765)
					entryMessage = entryMessage.Substring(0, 32765);

				if (IsLogToDebugOut)
					Debug.WriteLine(entryMessage);
				else
					logger.WriteEntry(entryMessage, type);
			}
			catch (Exception e)
			{
				try
				{
                    // If logger is null or unusable, this throws too and the Trace fallback is
                    // used.
                    logger.WriteEntry("Error writing to event log.", EventLogEntryType.Error);
				}
				catch 
				{                   
					Trace.TraceError("Error writing to event log.\nException:\n{0}", e.ToString());
				}
			}            
		}

		/// <summary>
		/// Args follow string.Format rules. A bad format string is logged unformatted.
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
	}
}
