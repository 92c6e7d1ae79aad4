using System;

namespace Encore.Logger
{
    /// <summary>
    /// Writes log entries to standard error.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Logs an error on one line: the type, the message and the exception
        /// </summary>
        public static void LogError(string message, System.Exception e, Type type)
        {
            Console.Error.WriteLine("ERROR " + type + ": " + message + ": " + e.GetType() + ": " + e.Message.Replace(Environment.NewLine, " "));
        }
    }
}
