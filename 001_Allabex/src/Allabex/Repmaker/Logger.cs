/*
 * Forward informational and error messages, with an optional exception, to one log4net logger
 * named "Repmaker", obtained once when the class is first used.
 */
using System;
using log4net;

namespace Allabex.Repmaker
{
    /// <summary>
    /// Журнал генератора отчётов (log4net, логгер "Repmaker").
    /// </summary>
    public static class Logger
    {
        private static readonly ILog log = LogManager.GetLogger("Repmaker");

        public static void Info(string message)
        {
            log.Info(message);
        }

        public static void Error(string message)
        {
            log.Error(message);
        }

        public static void Error(string message, Exception exception)
        {
            log.Error(message, exception);
        }
    }
}
