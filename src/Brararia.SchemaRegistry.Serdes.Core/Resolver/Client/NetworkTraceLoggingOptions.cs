namespace Brararia.SchemaRegistry.Serdes.Core.Resolver.Client
{
    /// <summary>
    /// Configuration for network trace logging.
    /// </summary>
    internal class NetworkTraceLoggingOptions
    {
        /// <summary>
        /// Gets or sets whether to log request bodies.
        /// </summary>
        public bool LogRequestBodies { get; set; }

        /// <summary>
        /// Gets or sets whether to log response bodies.
        /// </summary>
        public bool LogResponseBodies { get; set; }

        /// <summary>
        /// Gets or sets the maximum size of logged content in bytes.
        /// </summary>
        public int NetworkTraceMaxLogSize { get; set; }
    }
}
