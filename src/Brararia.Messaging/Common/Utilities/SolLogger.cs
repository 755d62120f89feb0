/*
 * Wraps an NLog logger behind the ISolLogger level names, translating each call to the matching
 * NLog level. The constructor loads an NLog configuration file and then obtains the logger. Every
 * logging method and level check after that forwards to that one instance. Each ISolLogger level
 * is one step off the NLog level of the same name, so configuration rules must be written in NLog
 * terms.
 */
using System;
using NLog;

namespace Brararia.Messaging.Common.Utilities
{

    /// <summary>
    /// Six levels, each with three overloads (exception only, format only, exception plus format),
    /// and a matching Is...Enabled check for each level.
    /// </summary>
    internal interface ISolLogger
    {

        /// <summary>
        /// Callers can test these before building an expensive message; each reports whether the
        /// mapped NLog level is currently enabled.
        /// </summary>
        bool IsDebugEnabled { get; }

        bool IsErrorEnabled { get; }

        bool IsCriticalEnabled { get; }

        bool IsInfoEnabled { get; }

        bool IsNoticeEnabled { get; }

        bool IsWarningEnabled { get; }

        void LogDebug(Exception exception);

        void LogDebug(string format, params object[] args);

        void LogDebug(Exception exception, string format, params object[] args);

        void LogInfo(Exception exception);

        void LogInfo(string format, params object[] args);

        void LogInfo(Exception exception, string format, params object[] args);

        void LogNotice(Exception exception);

        void LogNotice(string format, params object[] args);

        void LogNotice(Exception exception, string format, params object[] args);

        void LogWarning(Exception exception);

        void LogWarning(string format, params object[] args);

        void LogWarning(Exception exception, string format, params object[] args);

        void LogError(Exception exception);

        void LogError(string format, params object[] args);

        void LogError(Exception exception, string format, params object[] args);

        void LogCritical(Exception exception);

        void LogCritical(string format, params object[] args);

        void LogCritical(Exception exception, string format, params object[] args);

    }
    /// <summary>
    /// Implements ISolLogger by delegation to the logger field rather than through the inherited
    /// Logger members.
    /// </summary>
    internal class SolLogger : NLog.Logger, ISolLogger
    {

        /// <summary>
        /// Starts true; Enable and Disable only flip this flag.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Target of every call below; set once in the constructor.
        /// </summary>
        private readonly Logger logger;

        public SolLogger(string configFilePath)
        {
            // LogManager is process-wide, so this configuration applies to every NLog logger in
            // the process, not only this one.
            LogManager.Setup().LoadConfigurationFromFile(configFilePath, true);
            // Runs after the configuration load so that the logger uses the rules just read; it is
            // named after this class, which is the name config rules must match.
            logger = LogManager.GetCurrentClassLogger();
        }

        public void Disable()
        {
            IsEnabled = false;
        }

        public void Enable()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Mapping: Debug→Trace, Info→Debug, Notice→Info, Warning→Warn, Error→Error,
        /// Critical→Fatal. For example, LogInfo output appears only when the configuration enables
        /// Debug for this logger.
        /// </summary>
        public bool IsDebugEnabled => logger.IsTraceEnabled;
        public bool IsErrorEnabled => logger.IsErrorEnabled;
        public bool IsCriticalEnabled => logger.IsFatalEnabled;
        public bool IsInfoEnabled => logger.IsDebugEnabled;
        public bool IsNoticeEnabled => logger.IsInfoEnabled;
        public bool IsWarningEnabled => logger.IsWarnEnabled;

        public void LogDebug(Exception exception)
        {
            logger.Trace(exception);
        }

        public void LogDebug(string format, params object[] args)
        {
            // Format and args are passed through unchanged, so placeholders follow NLog's rules,
            // e.g. LogDebug("{0} items", 3).
            logger.Trace(format, args);
        }

        public void LogDebug(Exception exception, string format, params object[] args)
        {
            logger.Trace(exception, format, args);
        }

        public void LogError(Exception exception)
        {
            logger.Error(exception);
        }

        public void LogError(string format, params object[] args)
        {
            logger.Error(format, args);
        }

        public void LogError(Exception exception, string format, params object[] args)
        {
            logger.Error(exception, format, args);
        }

        public void LogCritical(Exception exception)
        {
            logger.Fatal(exception);
        }

        public void LogCritical(string format, params object[] args)
        {
            logger.Fatal(format, args);
        }

        public void LogCritical(Exception exception, string format, params object[] args)
        {
            logger.Fatal(exception, format, args);
        }

        /// <summary>
        /// Goes to NLog Debug, consistent with IsInfoEnabled.
        /// </summary>
        public void LogInfo(Exception exception)
        {
            logger.Debug(exception);
        }

        public void LogInfo(string format, params object[] args)
        {
            logger.Debug(format, args);
        }

        public void LogInfo(Exception exception, string format, params object[] args)
        {
            logger.Debug(exception, format, args);
        }

        /// <summary>
        /// Notice maps to NLog Info, the level just below Warn.
        /// </summary>
        public void LogNotice(Exception exception)
        {
            logger.Info(exception);
        }

        public void LogNotice(string format, params object[] args)
        {
            logger.Info(format, args);
        }

        public void LogNotice(Exception exception, string format, params object[] args)
        {
            logger.Info(exception, format, args);
        }

        public void LogWarning(Exception exception)
        {
            logger.Warn(exception);
        }

        public void LogWarning(string format, params object[] args)
        {
            logger.Warn(format, args);
        }

        public void LogWarning(Exception exception, string format, params object[] args)
        {
            logger.Warn(exception, format, args);
        }


    }


}
