/*
 * Thin wrapper around one NLog logger that maps the application's error levels to NLog levels,
 * either through a method per level or through LogMessage.
 */
using Step.Model;
using System;

namespace Step.Utils
{
    public static class StepLogger
    {
        /// <summary>
        /// One shared logger named after this class, so all entries carry the StepLogger name
        /// rather than the caller's.
        /// </summary>
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Only the exception message is written; the stack trace and inner exceptions are not
        /// logged.
        /// </summary>
        public static void LogException(Exception ex, Constants.ERROR_LEVEL errorLevel)
        {
            LogMessage(ex.Message, errorLevel);
        }
        public static void LogMessage(string message, Constants.ERROR_LEVEL errorLevel)
        {
            // Levels other than the four listed fall through without writing anything.
            switch (errorLevel)
            {
                case Constants.ERROR_LEVEL.INFO:
                    Log.Info(message);
                    break;
                case Constants.ERROR_LEVEL.WARNING:
                    Log.Warn(message);
                    break;
                case Constants.ERROR_LEVEL.ERROR:
                    Log.Error(message);
                    break;
                case Constants.ERROR_LEVEL.FATAL:
                    Log.Fatal(message);
                    break;
            }
        }
        public static void LogInfo(string message)
        {
            Log.Info(message);
        }
        public static void LogWarning(string message)
        {
            Log.Warn(message);
        }
        public static void LogError(string message)
        {
            Log.Error(message);
        }
        public static void LogFatal(string message)
        {
            Log.Fatal(message);
        }
    }
}
