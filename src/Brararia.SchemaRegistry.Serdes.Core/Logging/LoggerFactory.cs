using System;

namespace Brararia.SchemaRegistry.Serdes.Core.Logging
{
    /// <summary>
    /// Creates the library's loggers, which write to standard error.
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Returns a logger named after the type.
        /// </summary>
        public static ILogger GetLogger(Type type)
        {
            return new ConsoleLogger(type.FullName ?? type.Name);
        }

        private sealed class ConsoleLogger : ILogger
        {
            private readonly string _name;

            internal ConsoleLogger(string name)
            {
                _name = name;
            }

            public bool IsEnabled(LogLevel level) => level >= LoggerConfiguration.LogLevel;

            public void Debug(string message) => Write(LogLevel.Debug, message);

            public void Debug(LogTemplate template, params object[] args) => Write(LogLevel.Debug, template.Format(args));

            public void Info(string message) => Write(LogLevel.Info, message);

            public void Warn(string message) => Write(LogLevel.Warn, message);

            public void Warn(LogTemplate template, params object[] args) => Write(LogLevel.Warn, template.Format(args));

            private void Write(LogLevel level, string message)
            {
                // Some callers log without asking IsEnabled first, so the level is checked here.
                if (IsEnabled(level))
                {
                    Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.ffff} {level.ToString().ToUpperInvariant()} {_name}: {message}");
                }
            }
        }
    }
}
