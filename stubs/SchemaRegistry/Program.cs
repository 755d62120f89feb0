// Stand-in for a schema registry server: keeps everything in memory and is meant for loopback
// addresses only (start it with --urls http://127.0.0.1:<port>).
namespace SchemaRegistry
{
    /// <summary>
    /// Command-line entry of the schema registry stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves until Ctrl-C; takes the host's usual arguments, such as --urls.
        /// </summary>
        public static void Main(string[] args)
        {
            RegistryServer.Run(args);
        }
    }
}
