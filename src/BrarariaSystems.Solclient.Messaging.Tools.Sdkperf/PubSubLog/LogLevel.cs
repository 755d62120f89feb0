namespace PubSubLog
{
    /// <summary>
    /// Severity of a log line, from least to most severe.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
