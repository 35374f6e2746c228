using System;

namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// Console write class
    /// </summary>
    public static class ConsoleWrite
    {
        /// <summary>
        /// Info message
        /// </summary>
        /// <param name="message"></param>
        public static void Info(string message)
        {
        }

        /// <summary>
        /// Error message
        /// </summary>
        /// <param name="message"></param>
        public static void Error(string message)
        {
            // The colour is reset after each line so later output uses the default colour.
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        /// <summary>
        /// Success message
        /// </summary>
        /// <param name="message"></param>
        public static void Success(string message)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        /// <summary>
        /// Warning message
        /// </summary>
        /// <param name="message"></param>
        public static void Warning(string message)
        {
        }
    }
}
