/*
 * Provides the core's main log4net logger, which writes to allabex.log in a logs folder. Under
 * ASP.NET hosting that folder is under the site; otherwise it is under the application base
 * directory. A named repository is created or reused and gets one file appender when it is first
 * configured; later calls only change its root level and replace the shared logger that Main
 * returns.
 */
using System;
using System.IO;
using System.Web.Hosting;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Allabex.Core.Logging
{
    /// <summary>
    /// Levels accepted by CreateDefaultLogger and translated to log4net levels by ToLevel.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogger
    {
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface ITextLogger
    {
        void Info(string message);
    }

    /// <summary>
    /// Журналы ядра. Основной журнал пишется в logs/allabex.log в папке сайта
    /// (вне сайта - в папке приложения).
    /// </summary>
    public static class Loggers
    {
        private const string REPOSITORY = "Allabex";
        private static ILogger m_main;

        public static ILogger Main
        {
            // Creates the logger lazily at Info level on first access. After any
            // CreateDefaultLogger call, it returns that call's logger.
            get { return m_main ?? (m_main = CreateDefaultLogger(LogLevel.Info)); }
        }

        public static ILogger CreateDefaultLogger(LogLevel level)
        {
            string dir = HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath("~/logs")
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            // Reuses an existing repository with this name instead of creating another one.
            var hierarchy = (Hierarchy)(Array.Exists(LogManager.GetAllRepositories(), r => r.Name == REPOSITORY)
                ? LogManager.GetRepository(REPOSITORY)
                : LogManager.CreateRepository(REPOSITORY));
            // The appender is attached only on first configuration, so repeated calls do not
            // duplicate log lines.
            if (!hierarchy.Configured)
            {
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                // The layout and appender are activated with ActivateOptions before use.
                // MinimalLock opens the file only for each write, which lets others write to it
                // between entries.
                layout.ActivateOptions();
                var appender = new FileAppender
                {
                    File = Path.Combine(dir, "allabex.log"),
                    AppendToFile = true,
                    Layout = layout,
                    LockingModel = new FileAppender.MinimalLock()
                };
                appender.ActivateOptions();
                hierarchy.Root.AddAppender(appender);
                hierarchy.Configured = true;
            }
            // The level is applied on every call, so the latest call decides what gets logged.
            // ToLevel maps any value not listed to Fatal.
            hierarchy.Root.Level = ToLevel(level);
            m_main = new DefaultLogger(LogManager.GetLogger(REPOSITORY, "Allabex.Main"));
            return m_main;
        }

        private static Level ToLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug: return Level.Debug;
                case LogLevel.Info: return Level.Info;
                case LogLevel.Warn: return Level.Warn;
                case LogLevel.Error: return Level.Error;
                default: return Level.Fatal;
            }
        }

        /// <summary>
        /// Passes error and info messages unchanged to the wrapped log4net logger.
        /// </summary>
        private class DefaultLogger : ILogger, ITextLogger
        {
            private readonly ILog m_log;

            public DefaultLogger(ILog log)
            {
                m_log = log;
            }

            public void Error(string message)
            {
                m_log.Error(message);
            }

            public void Error(string message, Exception exception)
            {
                m_log.Error(message, exception);
            }

            public void Info(string message)
            {
                m_log.Info(message);
            }
        }
    }
}
