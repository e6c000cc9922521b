using System;
using System.Diagnostics;

namespace WlanWizard.Lib.Common.Logger
{
    /// <summary>
    /// Writes one line per call, with time, level, category and message, to Trace, so that the
    /// caller chooses where the logs go.
    /// </summary>
    public static class Logger
    {
        public static void Debug(LogCategory category, string message) => Write("Debug", category, message);
        public static void Inform(LogCategory category, string message) => Write("Inform", category, message);
        public static void Warn(LogCategory category, string message) => Write("Warn", category, message);
        public static void Error(LogCategory category, string message) => Write("Error", category, message);

        private static void Write(string level, LogCategory category, string message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{category}] {message}");
        }
    }
}
