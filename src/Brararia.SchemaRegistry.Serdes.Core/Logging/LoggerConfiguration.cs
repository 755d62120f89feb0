namespace Brararia.SchemaRegistry.Serdes.Core.Logging
{
    /// <summary>
    /// Library-wide logging settings.
    /// </summary>
    public static class LoggerConfiguration
    {
        /// <summary>
        /// The least severe level written. Loggers read it at every call, so a change applies to
        /// loggers already made.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Warn;
    }
}
