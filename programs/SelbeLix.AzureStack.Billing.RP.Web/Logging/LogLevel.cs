namespace SelbeLix.AzureStack.Billing.RP.Web.Logging
{
    /// <summary>
    /// Defines the level of log filtering to apply.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// No log filtering.
        /// </summary>
        None = 0,

        /// <summary>
        /// Debug-level logging.
        /// </summary>
        Debug = 10,

        /// <summary>
        /// Information-level logging.
        /// </summary>
        Information = 20,

        /// <summary>
        /// Warning-level logging.
        /// </summary>
        Warning = 30,

        /// <summary>
        /// Error-level logging.
        /// </summary>
        Error = 40
    }
}
