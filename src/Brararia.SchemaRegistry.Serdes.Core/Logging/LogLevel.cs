namespace Brararia.SchemaRegistry.Serdes.Core.Logging
{
    /// <summary>
    /// Log levels, from the most to the least verbose.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }
}
