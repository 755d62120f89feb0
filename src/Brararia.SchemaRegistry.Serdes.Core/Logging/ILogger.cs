namespace Brararia.SchemaRegistry.Serdes.Core.Logging
{
    /// <summary>
    /// Logger of the schema-registry serdes.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Whether messages of the level are written.
        /// </summary>
        bool IsEnabled(LogLevel level);

        /// <summary>Writes a debug message.</summary>
        void Debug(string message);

        /// <summary>Writes a debug message, filling the template's holes from args in order.</summary>
        void Debug(LogTemplate template, params object[] args);

        /// <summary>Writes an info message.</summary>
        void Info(string message);

        /// <summary>Writes a warning.</summary>
        void Warn(string message);

        /// <summary>Writes a warning, filling the template's holes from args in order.</summary>
        void Warn(LogTemplate template, params object[] args);
    }
}
